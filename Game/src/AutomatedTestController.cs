/*
 * Drives the game as an unattended test client that survives scene loads. Start loads the
 * OnlineGameSetup scene. OnLevelWasLoaded then tells the setup scene from the game scene. In the
 * setup scene, Update acts at most once a second, walking the setup dialogs by picking a random
 * player count, zone and game type before starting an automated game. Any unexpected dialog backs
 * out and counts a retry in retriedStartup, and with KillIfStartUpsFail a second failed attempt
 * quits. On the Linux player, command-line flags can clear the client UUID at times and arm random
 * disconnects during a game.
 */
using UnityEngine;
using System;
public class AutomatedTestController : Singleton<AutomatedTestController> {
	private bool KillIfStartUpsFail = true;
	private bool ClearCLientUUIDSometimes = false;
	private bool RandomDisconnects = false;
	/// <summary>
	/// float.MaxValue keeps the quit check in Update from firing.
	/// </summary>
	private float AutoExitTime = float.MaxValue;
	private const bool OnlyJoinAutoClientGames = true;
	
	private float timeToNextAction;
	private bool startSetup=false;
	private int retriedStartup=0;
	private float requestZonesTime;
	/// <summary>
	/// Static, so the team name is picked once per process and reused on every return to the setup
	/// scene.
	/// </summary>
	private static string myTeamName;
	// Use this for initialization
	void Awake () {
		if (Application.platform == RuntimePlatform.LinuxPlayer){
			this.KillIfStartUpsFail = false;
			this.ClearCLientUUIDSometimes = HasCMDArgument("+ClearUUID");
			this.RandomDisconnects = HasCMDArgument("+RandomDisconnect");
		}
		
		Application.runInBackground = true;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		DontDestroyOnLoad(this.gameObject);
		
		// Casting the long tick count to int keeps its low 32 bits, giving a different seed per
		// launch.
		UnityEngine.Random.seed = (int) (System.DateTime.Now.Ticks);
		
		if (myTeamName == null) {
			// Range with int bounds excludes the upper one, so the suffix runs from 1000 to 9999.
			myTeamName = "AutoClientTeam "+UnityEngine.Random.Range(1000,10000);
		}
	}
	private static bool HasCMDArgument(string name) {
		foreach(string s in Environment.GetCommandLineArgs()) {
			if (s == name) return true;
		}
		return false;
	}
	private static string GetCMDArgument(string name) {
		string[] args = Environment.GetCommandLineArgs();
		// Stops before the last argument so args[i+1] stays in range; a name given as the final
		// argument yields null.
		for(int i=0; i < args.Length-1;i++) {
			if (args[i] == name) return args[i+1];
		}
		return null;
	}
	
	void Start () {
		Application.runInBackground = true;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Application.LoadLevel("OnlineGameSetup");
	}
	private float disconnecttime;
	void OnLevelWasLoaded(int level) {
		if (Singleton<GARTANEX_Client>.IsThereInstance()) {
			GARTANEX_Client.Instance.AutomatedTestClient=true;
			
			retriedStartup = 0;
			disconnecttime =0;
			// About one game in ten gets a disconnect time 0 to 20 real seconds after the scene
			// loads; zero means no disconnect is armed.
			if (RandomDisconnects && UnityEngine.Random.value > 0.9f) {
				disconnecttime = Time.realtimeSinceStartup +UnityEngine.Random.value * 20;
			}
		} else if (Singleton<OnlineSetupControl>.IsThereInstance()) {
			startSetup = true;
			
			TwoPlayerFunSettings.SetVolume(0f);
			Singleton<OnlineSetupControl>.Instance.Dialog_GameSelection.GetComponent<GameSelectionPanelControl>().SetAutoClientTeamname(myTeamName);
		}
	}
	
	// Update is called once per frame
	void Update () {
		Application.targetFrameRate=20;
		if (Time.realtimeSinceStartup > AutoExitTime) {
			Application.Quit();
		}
	
		// Time.deltaTime is scaled time, so the one-second step follows the game clock.
		timeToNextAction-=Time.deltaTime;
		if (timeToNextAction>0) return;
		timeToNextAction = 1;
		
		if (Singleton<OnlineSetupControl>.IsThereInstance()) {
			OnlineSetupControl ctrl = Singleton<OnlineSetupControl>.Instance;
			if (ctrl.GetCurrentDialog()==null) return;
			
			if (startSetup) {
				// Only matters where no stored UUID exists, since
				// ClientMainServerConnection.RequestClientConnection reloads it from PlayerPrefs
				// when the key is present.
				if (ClearCLientUUIDSometimes && UnityEngine.Random.value < 0.2f) {
					ClientMainServerConnection.ClientUUID=null;
				}
				
				// Reached when startSetup was set again after backing out, so the second failed
				// attempt quits.
				if (retriedStartup>1 && KillIfStartUpsFail) {
					Application.Quit();
				}
				
				OnlineSetupControl.OnlyJoinAutoTestClientGames = true;
				startSetup = false;
				
				OnlineSetupControl.IsOfflineGame = false;
				OnlineSetupControl.TeamMode = true;
				
				OnlineSetupControl.PlayerCount = 1;
				// A draw of 0.25 gives 1 player, 0.6 gives 2, 0.85 gives 3 and 0.95 gives 4,
				// weighting them 40, 40, 10 and 10 percent.
				float r = UnityEngine.Random.value;
				if (r<0.4) {
					OnlineSetupControl.PlayerCount = 1;
				} else if (r<0.8) {
					OnlineSetupControl.PlayerCount = 2;
				} else if (r<0.9) {
					OnlineSetupControl.PlayerCount = 3;
				} else {
					OnlineSetupControl.PlayerCount = 4;
				}
				
				requestZonesTime = Time.time;
				ctrl.SetDialog(ctrl.Dialog_ZoneSelection);
			} else if (ctrl.Dialog_ZoneSelection == ctrl.GetCurrentDialog()) {
				ZoneSelectionList list = ctrl.Dialog_ZoneSelection.GetComponentInChildren<ZoneSelectionList>();
				
				if (list!=null) {
					int zonecount = list.GetZoneCount();
					if (zonecount>0) {
						int n = UnityEngine.Random.Range(0,zonecount);
						list.OnZoneButtonPressed(list.GetButtons()[n].gameObject);
					} else if (Time.time - requestZonesTime > 5) {
						ctrl.OnBackPressed(null);
						startSetup = true;
						retriedStartup ++;
					}
				}
			} else if (ctrl.Dialog_GameSelection == ctrl.GetCurrentDialog()) {
				if (UnityEngine.Random.value > 0.5) {
					OnlineSetupControl.GameTypeChoosen = TwoPlayerFunGlobal.GameType.AllGame;
				} else {
					// Int Range excludes 3, so this picks one of the enum values 0, 1 or 2.
					OnlineSetupControl.GameTypeChoosen = (TwoPlayerFunGlobal.GameType)UnityEngine.Random.Range(0,3);
				}
				
				
				ctrl.StartAutomatedGame();
			}else if (ctrl.Dialog_WaitForGame != ctrl.GetCurrentDialog()) {
				ctrl.OnBackPressed(null);
				startSetup = true;
				retriedStartup ++;
			}
        }
		
		if (disconnecttime !=0 && Singleton<GARTANEX_Client>.IsThereInstance() && Time.realtimeSinceStartup> disconnecttime) {
			// Cleared first so the disconnect fires only once per armed time.
			disconnecttime=0;
			Network.Disconnect();
		}
	}
}
