/*
 * Handles the player-count screen's buttons each frame. Each count button stores its player mode
 * in the shared settings and loads the game choice scene, whose soccer button reads that mode;
 * Exit quits the application. Only the first clicked button in the chain is handled per frame.
 */
using UnityEngine;

public class PlayerCountMenu : MonoBehaviour 
{
	public ColliderButton TwoPlayers;
	public ColliderButton ThreePlayers;
	public ColliderButton FourPlayers;
	public ColliderButton TwoVSTwo;
	public ColliderButton Exit;
	
	void Start () 
	{
	}
	
	void Update () 
	{
		if (TwoPlayers.GetClicked())
		{
			TwoPlayerFunSettings.Mode = TwoPlayerFunSettings.PlayerFunMode.Two;
			Application.LoadLevel("ChooseGame");
		}
		else if (ThreePlayers.GetClicked())
		{
			TwoPlayerFunSettings.Mode = TwoPlayerFunSettings.PlayerFunMode.Three;
			Application.LoadLevel("ChooseGame");
		}
		else if (FourPlayers.GetClicked())
		{
			TwoPlayerFunSettings.Mode = TwoPlayerFunSettings.PlayerFunMode.Four;
			Application.LoadLevel("ChooseGame");
		}
		else if (TwoVSTwo.GetClicked())
		{
			TwoPlayerFunSettings.Mode = TwoPlayerFunSettings.PlayerFunMode.Teams;
			Application.LoadLevel("ChooseGame");
		}
		else if (Exit.GetClicked())
		{
			Application.Quit();
		}
	}
}
