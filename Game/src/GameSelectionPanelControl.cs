/*
 * Drives the game selection panel. On enable it restores the team name, sends it to the main
 * server, sets which game buttons show for offline or online play, and clears the per-game player
 * counts before asking the server for them online. UpdatePlayerCounts fills the count labels from
 * a dictionary. A game button press records the chosen game type, opens that game's setup dialog
 * and resends the label's team name. The team name is held in a static field, so it survives panel
 * switches, and on mobile it is written to PlayerPrefs when the panel is disabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameSelectionPanelControl : Singleton<GameSelectionPanelControl>
{
	public UILabel TitleLabel;
	public UILabel TeamnameLabel;
	public GameObject TeamNameInput;
	
    /// <summary>
    /// Null until the first enable; shared by every instance of the panel.
    /// </summary>
    static string teamName;
	public GameObject TankGameButton;
	public GameObject SoccerGameButton;
	public GameObject RaceGameButton;
	public GameObject RandomGameButton;

	public UIGrid GameGrid;

	void Start()
	{
	}

	void OnEnable()
	{
	    // Only the first enable reads the name; later enables reuse the static value, which
	    // OnDisable keeps in step with the label.
	    if(teamName == null)
	    {
	        if(Application.platform == RuntimePlatform.Android ||
	           Application.platform == RuntimePlatform.IPhonePlayer)
	            teamName = PlayerPrefs.GetString("Teamname", "Unnamed Team");
	        else
	            teamName = "Unnamed Team";
	    }
		
		TitleLabel.text = OnlineSetupControl.IsOfflineGame ? "Select Game" : "Select Competition";

		ClientMainServerConnection conn = ClientMainServerConnection.Instance;

		conn.UpdateTeamname(teamName);
		TeamnameLabel.text = teamName;

		TeamNameInput.SetActive(!OnlineSetupControl.IsOfflineGame);

		TankGameButton.SetActive(true);
		RaceGameButton.SetActive(true);
        // Hides all count labels so stale counts from an earlier visit never show.
        UpdatePlayerCounts(null);
		if(OnlineSetupControl.IsOfflineGame)
		{
			// Offline soccer is offered only in team mode or with exactly two players.
			bool canPlaySoccer = OnlineSetupControl.TeamMode || OnlineSetupControl.PlayerCount == 2;
			SoccerGameButton.SetActive(canPlaySoccer);		
			RandomGameButton.SetActive(false);
		}
		else
		{
			SoccerGameButton.SetActive(true);		
	
			RandomGameButton.SetActive(true);
			ClientMainServerConnection.Instance.GetGamePlayerCounts(OnlineSetupControl.Instance.GetZoneName());
		}

		// Runs after all button visibility changes so the grid lays out the final set.
		GameGrid.Reposition();
	}
    public void SetAutoClientTeamname(string newteamname)
    {
        teamName = newteamname;
        TeamnameLabel.text = newteamname;
    }


    /// <summary>
    /// Counts arrive as string values keyed by game: "TankFight", "CarRace", "Soccer" and "All".
    /// For example, {"Soccer":"12"} shows "12 Players" on the soccer button only, and a null
    /// dictionary leaves every label hidden.
    /// </summary>
    public void UpdatePlayerCounts(Dictionary<string,object> playercounts)
    {
		GameSelectionButton tbuttonscript = TankGameButton.GetComponent<GameSelectionButton>();
		GameSelectionButton sbuttonscript = SoccerGameButton.GetComponent<GameSelectionButton>();
		GameSelectionButton cbuttonscript = RaceGameButton.GetComponent<GameSelectionButton>();
		GameSelectionButton rbuttonscript = RandomGameButton.GetComponent<GameSelectionButton>();

		tbuttonscript.PlayerCountLabel.gameObject.SetActive(false);
		sbuttonscript.PlayerCountLabel.gameObject.SetActive(false);
		cbuttonscript.PlayerCountLabel.gameObject.SetActive(false);
		rbuttonscript.PlayerCountLabel.gameObject.SetActive(false);
        if(playercounts == null)
            return;
        if(playercounts.ContainsKey("TankFight"))
        {
			tbuttonscript.PlayerCountLabel.text = (string)playercounts["TankFight"] + " Players";
			tbuttonscript.PlayerCountLabel.gameObject.SetActive(true);
        }

        if(playercounts.ContainsKey("CarRace"))
        {
			cbuttonscript.PlayerCountLabel.text = (string)playercounts["CarRace"] + " Players";
			cbuttonscript.PlayerCountLabel.gameObject.SetActive(true);
        }

		if(playercounts.ContainsKey("Soccer"))
		{
			sbuttonscript.PlayerCountLabel.text = (string)playercounts["Soccer"] + " Players";
			sbuttonscript.PlayerCountLabel.gameObject.SetActive(true);
		}

		if(playercounts.ContainsKey("All"))
		{
			rbuttonscript.PlayerCountLabel.text = (string)playercounts["All"] + " Players";
			rbuttonscript.PlayerCountLabel.gameObject.SetActive(true);
		}
    }
	void OnDisable()
	{
		teamName = TeamnameLabel.text;

		if(Application.platform == RuntimePlatform.Android ||
		   Application.platform == RuntimePlatform.IPhonePlayer)
			PlayerPrefs.SetString("Teamname", teamName);
	}
	public void OnGameButtonPressed(GameObject button)
	{
		OnlineSetupControl setupControlInstance = OnlineSetupControl.Instance;
		
		// Buttons are told apart by their GameObject names, so renaming one in the scene drops it
		// from this chain.
		if(button.name == "TankGameButton")
		{
			OnlineSetupControl.GameTypeChoosen = TwoPlayerFunGlobal.GameType.TankFight;
			setupControlInstance.SetDialog(setupControlInstance.Dialog_TankSetup);
		}
		else if(button.name == "RaceGameButton")
		{
			OnlineSetupControl.GameTypeChoosen = TwoPlayerFunGlobal.GameType.CarRace;
			setupControlInstance.SetDialog(setupControlInstance.Dialog_RaceSetup);
		}
		else if(button.name == "SoccerGameButton")
		{
			OnlineSetupControl.GameTypeChoosen = TwoPlayerFunGlobal.GameType.Soccer;
			setupControlInstance.SetDialog(setupControlInstance.Dialog_SoccerSetup);
		}
		else if(button.name == "MultiGameCompetitionButton")
		{
			OnlineSetupControl.GameTypeChoosen = TwoPlayerFunGlobal.GameType.AllGame;
			setupControlInstance.SetDialog(setupControlInstance.Dialog_AllGameCompetitionSetup);	
		}
		
		// online game
		if(!OnlineSetupControl.IsOfflineGame)
		{
			GARTANEX_Global.TryShowInterstitial();
		}

		// Reads the label rather than the static field, so an edit made on the panel is what
		// reaches the server.
		teamName = TeamnameLabel.text;
		ClientMainServerConnection connection = ClientMainServerConnection.Instance;
		connection.UpdateTeamname(teamName);
	}
	void Update() 
	{
	}
}
