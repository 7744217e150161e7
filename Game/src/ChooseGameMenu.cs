/*
 * Routes the game-choice screen's buttons to scenes each frame, handling one click per frame in
 * the order Soccer, Race, Tank, Back. The Soccer scene depends on the player mode that the
 * player-count menu stored; the other buttons load fixed scenes.
 */
using UnityEngine;

public class ChooseGameMenu : MonoBehaviour 
{
	public ColliderButton Soccer;
	public ColliderButton Race;
	public ColliderButton Tank;
	public ColliderButton Back;
	
	void Start() 
	{
	}
	
	void Update() 
	{
		if (Soccer.GetClicked())
		{
			// Mode Teams, for example, loads "SoccerGameTeams"; a mode outside the four cases
			// leaves the name empty.
			string GameToStart = string.Empty;
			switch(TwoPlayerFunSettings.Mode)
			{
			case TwoPlayerFunSettings.PlayerFunMode.Two: GameToStart = "SoccerGame2"; break;
			case TwoPlayerFunSettings.PlayerFunMode.Three: GameToStart = "SoccerGame3"; break;
			case TwoPlayerFunSettings.PlayerFunMode.Four: GameToStart = "SoccerGame4"; break;
			case TwoPlayerFunSettings.PlayerFunMode.Teams: GameToStart = "SoccerGameTeams"; break;
			}
			
			Application.LoadLevel(GameToStart);
		}
		else if (Race.GetClicked())
		{
			Application.LoadLevel("RaceTrack1");
		}
		else if (Tank.GetClicked())
		{
			Application.LoadLevel("TankGame");
		}
		else if (Back.GetClicked())
		{
			Application.LoadLevel("ChoosePlayerCount");
		}
	}
}
