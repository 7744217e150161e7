/*
 * Clicking asks the main menu to activate the game panel assigned to this button.
 */
using UnityEngine;

public class PFGameButton : MonoBehaviour 
{
	public UIPanel GamePanel;
	
	void Start () 
	{
		
	}
	
	void OnClick()
	{
		MainMenu.Instance.ActivatePanel(GamePanel);
	}
	
	void Update () 
	{
		
	}
}
