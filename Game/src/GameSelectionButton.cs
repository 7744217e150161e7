/*
 * Holds the player-count label that the game selection panel fills and toggles per button.
 */
using UnityEngine;

public class GameSelectionButton : MonoBehaviour 
{
	public UILabel PlayerCountLabel;

	void Start () 
	{
		
	}

	void Update () 
	{
		
	}
}
