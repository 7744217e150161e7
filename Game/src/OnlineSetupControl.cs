/*
 * Runs the menu scene as a stack of dialogs. Only the dialog on top is active, SetDialog pushes,
 * and back steps pop. The player picks a player count, an online zone, a game type and a map.
 * StartGame then either asks ClientMainServerConnection for an online game or fills the
 * GARTANEX_LocalGame statics and loads LocalGameScene. Static fields such as StartMode,
 * GameTypeChoosen, PlayerCount and ZoneName outlive scene loads, so on returning, Start uses
 * StartMode to rebuild the stack and pick the first dialog. Each frame, Update also handles
 * purchases, the rating prompt, the keep-awake state and the idle disconnect from the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OnlineSetupControl:Singleton<OnlineSetupControl>
{	public enum StartModeEnum
	{   FirstStart,
		ShowRanking,
		NextOfflineGame,
		ShowOnlineErrorMessage
	}
	
	/// <summary>
	/// Read once in Start to choose the entry dialog and how much back history to rebuild. It is
	/// static, so another scene can set it before loading this one.
	/// </summary>
	public static OnlineSetupControl.StartModeEnum StartMode;
	public static string OnlineErrorMessage=string.Empty;
	/// <summary>
	/// Seconds since level load before Update may drop an idle server connection.
	/// </summary>
	public const float WaitingForResponseTimeout=10f;
	public const float WaitingForConnectionTimeout=4f;
	
	public static bool OnlyJoinAutoTestClientGames;
	
	public 	bool editor_ClearPrefs=false;
	
	
	public	AudioClip Button_Sound;
	
	public	GameObject Dialog_ZoneSelection;
	public	GameObject Dialog_GameSelection;
	public	GameObject Dialog_PlayerCountSelection;
	public 	GameObject Dialog_WaitForGame;
	public  GameObject Dialog_RaceSetup;
	public  GameObject Dialog_TankSetup;
	public  GameObject Dialog_SoccerSetup;
	public	GameObject Dialog_Settings;	
	public  GameObject Dialog_AllGameCompetitionSetup;
	public  RankingPage Dialog_RankingPage;
	public	GameObject Dialog_Exit;
	public	GameObject Dialog_Error;
	public	GameObject DialogError_TryUpdateButton;
	public 	GameObject Dialog_PurchaseFullVersion;
	public 	GameObject Dialog_PurchaseFullVersionInvite;
	public	GameObject Dialog_ClearRankings;
	public 	GameObject Dialog_RateFilter;
	public	GameObject Dialog_RatingDialog;
	
	public	UILabel ErrorText;
	
	private MainServerConnection serverConnection;
	private float reconnectTime;
	
	/// <summary>
	/// Every dialog SetDialog can switch. It is filled in Start, and SetDialog deactivates all of
	/// its entries except the one being shown. Dialog_Exit is not in it and is toggled on its own.
	/// </summary>
	private List<GameObject> dialog;
	/// <summary>
	/// Back history. The top is the dialog on screen. Entries pushed directly, not through
	/// SetDialog, are history only and stay inactive until reached by a back step.
	/// </summary>
	private Stack<GameObject> dialogStack=new Stack<GameObject>();
	
	private float lastButtonSound;
	
	public static bool TeamMode;
	public static bool IsOfflineGame;
	public static int PlayerCount;
	public static TwoPlayerFunGlobal.GameType GameTypeChoosen;
	public static string ZoneName;
	
	/// <summary>
	/// Tracks whether the keep-awake and background settings are applied, so Update changes them
	/// only when the connection state flips.
	/// </summary>
	private bool neverSleepAndRunInBackground;
	
	/// <summary>
	/// Last StartGame arguments, kept so a game start cut off by pausing can be retried on resume.
	/// </summary>
	private int lastStartGameMap;
	private int lastStartGameMaxMap;
	private bool wasStartingGameBeforePause;
	public GARTANEX_Global googleInterfacePrefab;
	void Start()
	{	if(GARTANEX_Global.Instance==null)
		{	Debug.Log("GARTANEX instanec is null?!");
			Instantiate(googleInterfacePrefab);
		}
		Application.targetFrameRate=60;
		// Outside automated tests the app sleeps and pauses normally until Update sees a live
		// connection.
		neverSleepAndRunInBackground=false;
		if(!Singleton<AutomatedTestController>.IsThereInstance())
		{	Application.runInBackground=false;
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}else
			Application.runInBackground=true;
		ASGlobal.Instance.TrackPageView(Application.loadedLevelName);
		if(ASGlobal.Instance.GetIsPurchased("action424_full"))
		{	TwoPlayerFunSettings.SetFullVersion(false,true);
		}else
		if(ASGlobal.Instance.GetIsPurchased("action424_full_sp"))
		{	TwoPlayerFunSettings.SetFullVersion(true,true);
		}
			
		dialog=new List<GameObject>();
		dialog.Add(Dialog_PlayerCountSelection);
		dialog.Add(Dialog_ZoneSelection);
		dialog.Add(Dialog_GameSelection);
		dialog.Add(Dialog_WaitForGame);
		dialog.Add(Dialog_SoccerSetup);
		dialog.Add(Dialog_RaceSetup) ;
		dialog.Add(Dialog_TankSetup);
		dialog.Add(Dialog_AllGameCompetitionSetup);
		dialog.Add(Dialog_RankingPage.gameObject);
		dialog.Add(Dialog_Settings);
		dialog.Add(Dialog_Error);
		dialog.Add(Dialog_PurchaseFullVersion);
		dialog.Add(Dialog_ClearRankings);
		dialog.Add(Dialog_RatingDialog);
		dialog.Add(Dialog_RateFilter);
		dialog.Add(Dialog_PurchaseFullVersionInvite);
		
		// All dialogs start hidden, so the switch below decides the only visible one.
		foreach(GameObject go in dialog)
		{	go.SetActive(false);
		}
		
		switch(StartMode)
		{	case StartModeEnum.FirstStart:
			SetDialog(Dialog_PlayerCountSelection);

			break;
			
		// Back history is rebuilt so back from the setup dialog leads to game selection, then
		// player count. SetDialog adds the setup dialog on top, giving three entries.
		case StartModeEnum.NextOfflineGame:
			dialogStack.Push(Dialog_PlayerCountSelection);
			dialogStack.Push(Dialog_GameSelection);
			switch(GameTypeChoosen)
			{case TwoPlayerFunGlobal.GameType.TankFight:
				SetDialog(Dialog_TankSetup);
				break;
			case TwoPlayerFunGlobal.GameType.Soccer:
				SetDialog(Dialog_SoccerSetup);
				break;
			case TwoPlayerFunGlobal.GameType.CarRace:
				SetDialog(Dialog_RaceSetup);
				break;
			case TwoPlayerFunGlobal.GameType.AllGame:
				SetDialog(Dialog_AllGameCompetitionSetup);
				break;
			}
			GARTANEX_Global.TryShowInterstitial();
			break;
			
		case StartModeEnum.ShowRanking:
			StartCoroutine(DelayedShowRanking());
			break;
			
		// Rebuilds the full history so OK on the error dialog steps back through setup, game
		// selection, zone and player count.
		case StartModeEnum.ShowOnlineErrorMessage:
			dialogStack.Push(Dialog_PlayerCountSelection);
			dialogStack.Push(Dialog_ZoneSelection);
			dialogStack.Push(Dialog_GameSelection);
			switch(GameTypeChoosen)
			{   case TwoPlayerFunGlobal.GameType.TankFight:
					dialogStack.Push(Dialog_TankSetup);
					break;
				case TwoPlayerFunGlobal.GameType.Soccer:
					dialogStack.Push(Dialog_SoccerSetup);
					break;
				case TwoPlayerFunGlobal.GameType.CarRace:
					dialogStack.Push(Dialog_RaceSetup);
					break;
				case TwoPlayerFunGlobal.GameType.AllGame:
					SetDialog(Dialog_AllGameCompetitionSetup);
					break;
			}
			ErrorText.text=OnlineErrorMessage;
			DialogError_TryUpdateButton.SetActive(false);
			// Error ends up on top of the stack, and back from it pops it and reshows the dialog
			// below.
			SetDialog(Dialog_Error);
				break;
			
			default:
				SetDialog(Dialog_PlayerCountSelection);
				break;
		}
	}
	
	/// <summary>
	/// Rebuilds the same history as the error case, then shows the ranking on top. The short wait
	/// delays this past the scene start.
	/// </summary>
	IEnumerator DelayedShowRanking()
	{	yield return new WaitForSeconds(0.333f);
		dialogStack.Push(Dialog_PlayerCountSelection);
		dialogStack.Push(Dialog_ZoneSelection);
		dialogStack.Push(Dialog_GameSelection);
		switch(GameTypeChoosen)
		{case TwoPlayerFunGlobal.GameType.TankFight:
			dialogStack.Push(Dialog_TankSetup);
			break;
		case TwoPlayerFunGlobal.GameType.Soccer:
			dialogStack.Push(Dialog_SoccerSetup);
			break;
		case TwoPlayerFunGlobal.GameType.CarRace:
			dialogStack.Push(Dialog_RaceSetup);
			break;
		case TwoPlayerFunGlobal.GameType.AllGame:
			dialogStack.Push(Dialog_AllGameCompetitionSetup);
			break;
		}
		TriggerInvitePurchaseDialog();
		OnShowRanking();
	}
	
	/// <summary>
	/// Returns null rather than throwing when the stack is empty, so callers can compare against
	/// any dialog.
	/// </summary>
	public GameObject GetCurrentDialog()
	{	if(dialogStack.Count==0)
		{	return null;
		}
		return dialogStack.Peek();
	}
	
	/// <summary>
	/// Only for non-full versions, with Random.value above 0.65, roughly a 35% chance per call.
	/// </summary>
	public void TriggerInvitePurchaseDialog()
	{if(!TwoPlayerFunSettings.GetFullVersion() &&
		   UnityEngine.Random.value>0.65f)
		{	SetDialog(Dialog_PurchaseFullVersionInvite);
		}
	}
	
	public void OnSettings(GameObject button)
	{	if(dialogStack.Peek()!=Dialog_Settings)
		{	SetDialog(Dialog_Settings);
		}
	}
	
	public string GetZoneName()
	{	return ZoneName;
	}
	
	public TwoPlayerFunGlobal.GameType GetGameType()
	{	return GameTypeChoosen;
	}
	
	void OnDestroy()
	{
	}
	public void OnSoundChanged(bool v)
	{	TwoPlayerFunSettings.SetVolume(v?1:0);
	}
	
	/// <summary>
	/// Expects at least one entry, since the final Pop runs unconditionally. The bottom dialog is
	/// popped and re-pushed by SetDialog, leaving the stack with just that one entry.
	/// </summary>
	public void GoBackToFirstMenu()
	{	while(dialogStack.Count>1)
		{	dialogStack.Pop();
		}
		GameObject d=dialogStack.Pop();
		SetDialog(d);
	}
	
	public void OnBackPressed(GameObject go)
	{			
		// With one or no entries there is nothing to go back to, so back toggles the exit prompt
		// instead.
		if(dialogStack.Count<2)
		{	Dialog_Exit.SetActive(!Dialog_Exit.activeSelf);
			return;
		}
		// Leaving the waiting dialog drops any connection to the server so no game keeps starting
		// in the background.
		if(GetCurrentDialog()==Dialog_WaitForGame)
		{	//if game isnt canceled during load time
			ClientMainServerConnection cc=Singleton<ClientMainServerConnection>.Instance;
			if(cc.IsClientConnected())
			    cc.Disconnect();
		}
		// Two pops then one push: for [PlayerCount, GameSelection, TankSetup] this removes
		// TankSetup and GameSelection, then SetDialog re-pushes GameSelection, giving
		// [PlayerCount, GameSelection].
		GameObject curdialog=dialogStack.Pop();
		GameObject beforedialog=dialogStack.Pop();
		SetDialog(beforedialog);
	}
	
	/// <summary>
	/// Drops the top entry without changing what is shown, keeping at least one entry.
	/// </summary>
	public void PopDialog()
	{	if(dialogStack.Count>1)
		{	dialogStack.Pop();
		}
	}
	
		
	/// <summary>
	/// Clicks closer than 0.1 s apart in real time are muted, so a SetDialog right after another
	/// sound call stays silent.
	/// </summary>
	public void PlayButtonSound()
	{	if(TwoPlayerFunSettings.GetSoundOn()==false)
		{	return;
		}
		float t=Time.realtimeSinceStartup;
		if(t-lastButtonSound<0.1f)
		{	return;
		}
		lastButtonSound=t;
		AudioSource.PlayClipAtPoint(Button_Sound,Vector3.zero);
	}
	/// <summary>
	/// Activates only nextdialog, or none when it is null. A null argument also pushes nothing.
	/// </summary>
	public void SetDialog(GameObject nextdialog)
	{	PlayButtonSound();
		Dialog_Exit.SetActive(false);
		for(int i=0;i<dialog.Count;i++)
		{	dialog[i].SetActive(dialog[i]==nextdialog);
		}
		
		if(nextdialog!=null)
		{dialogStack.Push(nextdialog);
			//request zone list on open
		 if(nextdialog==Dialog_ZoneSelection)
		 {	print("Getting Zones!");
			ClientMainServerConnection cc=Singleton<ClientMainServerConnection>.Instance;
			Dialog_ZoneSelection.GetComponent<ZoneSelectionList>().Clear();
			cc.GetZones();
		 }
		}
	}
	
	public void OnRateNeverPressed()
	{	OnBackPressed(null);
		ASGlobal.Instance.TrackEvent("Rating","Pressed","Never",1);
		TwoPlayerFunSettings.SetRatingDone();
		MyPlayerPrefs.Save();
	}
	
	public void OnRateAllreadyPressed()
	{	OnBackPressed(null);
		ASGlobal.Instance.TrackEvent("Rating","Pressed","AllreadyDone",1);
		TwoPlayerFunSettings.SetRatingDone();
		MyPlayerPrefs.Save();
	}
	
	public void OnRateAnotherTimePressed()
	{	OnBackPressed(null);
		// Postpones the prompt by 5*60 = 300 units of the rate timer without marking rating done.
		TwoPlayerFunSettings.ResetRateTimer(5*60);
		ASGlobal.Instance.TrackEvent("Rating","Pressed","AnotherTime",1);
	}
	
	public void OnRateButtonPressed()
	{	int setstars=Dialog_RateFilter.GetComponentInChildren<UIRateStars>().currentSetStars;
		OnBackPressed(null);
		TwoPlayerFunSettings.ResetRateTimer(30*60);
		ASGlobal.Instance.TrackEvent("Rating","Pressed","Rate",setstars);
		TwoPlayerFunSettings.SetRatingDone();
		MyPlayerPrefs.Save();
		// Four or five stars calls OpenGooglePlaySite, and three or fewer calls OpenFeedbackMail.
		if(setstars>3)
		{	ASGlobal.Instance.OpenGooglePlaySite();
			
		}else
		{	ASGlobal.Instance.OpenFeedbackMail();
		}
	}
	
	public void OnExitPressed(GameObject button)
	{	print ("Calling Quit");
		Application.Quit();
	}
	
	public void OnErrorOk(GameObject button)
	{	OnBackPressed(button);
	}
	
	public void OnTryUpdate(GameObject button)
	{	ASGlobal.Instance.OpenUpdatePage();
	}
	
	public void OnZoneSelected(ZoneData zone)
	{	ZoneName=zone.ZoneName;
		SetDialog(Dialog_GameSelection);
	}
	
	public void OnLocalPlayerCountSelected(GameObject button)
	{	IsOfflineGame=true;
		// The button name carries the count after "Players": "Players5" becomes "5", then 5.
		// int.Parse throws if the remainder is not a number.
		string id=button.name;
		id=id.Remove(0,"Players".Length);
		PlayerCount=int.Parse(id);

		// PlayerCount is already set when a non-full version is sent to the purchase dialog
		// instead.
		if(TwoPlayerFunSettings.GetFullVersion()==false)
		{	PFPurchasableItem pi=button.GetComponent<PFPurchasableItem>();
			if(pi!=null && pi.NeedToPay_LocalGame)
			{	SetDialog(Dialog_PurchaseFullVersion);
				return;
			}
		}
		// A count of 5 stands for four players in teams. For example, "Players5" gives PlayerCount
		// 4 and TeamMode true.
		if(PlayerCount==5)
		{	PlayerCount=4;
			TeamMode=true;
		}else
		{	TeamMode=false;
		}
		SetDialog(Dialog_GameSelection);
	}
	
	/// <summary>
	/// Unlike the local variant, the purchase check runs before the name is parsed, and online
	/// games always use TeamMode.
	/// </summary>
	public void OnOnlinePlayerCountSelected(GameObject button)
	{	if(TwoPlayerFunSettings.GetFullVersion()==false)
		{	PFPurchasableItem pi=button.GetComponent<PFPurchasableItem>();
			if(pi!=null && pi.NeedToPay_OnlineGame)
			{	SetDialog(Dialog_PurchaseFullVersion);
				return;
			}
		}
		string id=button.name;
		id=id.Remove(0,"Players".Length);
		print ("Buttonid "+id);
		PlayerCount=int.Parse(id);
		IsOfflineGame=false;
		TeamMode=true;
		SetDialog(Dialog_ZoneSelection);
	}
	
	public  void OnCarRacePlay(GameObject button)
	{   ASSingleSelectList l=Dialog_RaceSetup.GetComponentInChildren<ASSingleSelectList>();
		if(GoPurchaseMenuIfNeedToPurchase(l.GetSelected()))
		{	return;
		}
        // The selected identifier is the map id. An identifier of -1 lets StartGame pick a random
        // map offline.
        int level=int.Parse(l.GetSelectedIdentifier());
		
		// Highest identifier in the list. For identifiers 0, 1 and 2 it is 2, which bounds a
		// random pick.
		int maxmapid=0;
		foreach(ASListElement le in l.GetElements())
		{	maxmapid=Mathf.Max(maxmapid,int.Parse(le.Identifier));
		}
		print ("maxmapid "+maxmapid);
		print ("selected level "+level);
	    StartGame(level,maxmapid);
	}
	
	/// <summary>
	/// Returns true after showing the purchase dialog when the selected element needs payment in
	/// the current mode, online or offline. Full versions always pass.
	/// </summary>
	bool GoPurchaseMenuIfNeedToPurchase(ASListElement e)
	{	if(TwoPlayerFunSettings.GetFullVersion())
		{	return false;
		}
		PFPurchasableItem pi=e.gameObject.GetComponent<PFPurchasableItem>();
		if(IsOfflineGame && pi.NeedToPay_LocalGame)
		{	SetDialog(Dialog_PurchaseFullVersion);
			return true;
		}
		if(!IsOfflineGame && pi.NeedToPay_OnlineGame)
		{	SetDialog(Dialog_PurchaseFullVersion);
			return true;
		}
		return false;
	}
	
    public void OnTankFightPlay(GameObject button)
	{	ASSingleSelectList l=Dialog_TankSetup.GetComponentInChildren<ASSingleSelectList>();
		if(GoPurchaseMenuIfNeedToPurchase(l.GetSelected()))
		{	return;
		}
        int level=int.Parse(l.GetSelectedIdentifier());
		int maxmapid=0;
		foreach(ASListElement le in l.GetElements())
		{	maxmapid=Mathf.Max(maxmapid,int.Parse(le.Identifier));
		}
		StartGame(level,maxmapid);
	}
	
	/// <summary>
	/// Sends the ranking request before the page is shown and cleared, so the page fills when the
	/// reply arrives.
	/// </summary>
	public void OnShowRanking()
	{  	ClientMainServerConnection cc=Singleton<ClientMainServerConnection>.Instance;		
      	cc.RequestRanking(ZoneName,GameTypeChoosen,-1);
	  	SetDialog(Dialog_RankingPage.gameObject);
	  	Dialog_RankingPage.Clear();
		Dialog_RankingPage.SetTitleText(""+GetGameTypeRankingName(GameTypeChoosen)+" Ranking");
	}
	
	/// <summary>
	/// The switch reads the static GameTypeChoosen. Unlisted types give an empty name, so the title
	/// is just " Ranking".
	/// </summary>
	string GetGameTypeRankingName(TwoPlayerFunGlobal.GameType gt)
	{	switch(GameTypeChoosen)
		{case TwoPlayerFunGlobal.GameType.TankFight:
			return "Tank Fight";
		case TwoPlayerFunGlobal.GameType.CarRace:
			return "Race";
		case TwoPlayerFunGlobal.GameType.Soccer:
			return "Tablet Soccer";
		case TwoPlayerFunGlobal.GameType.AllGame:
			return "Random Game";
		}
		return string.Empty;
	}
	
	public void OnMultiGamePlay(GameObject button)
	{
		StartGame(0,1);
	}
	
	public void OnSoccerPlay(GameObject button)
	{	StartGame(0,1);
	}
	
	/// <summary>
	/// Map id -1 means a random map when offline, chosen from 0 and 1.
	/// </summary>
	public void StartAutomatedGame()
	{	StartGame(-1,1);
	}
	
	/// <summary>
	/// Both arguments are stored first so OnApplicationPause can repeat this exact call.
	/// </summary>
	void StartGame(int mapid,int maxmapid)
	{	lastStartGameMap=mapid;
		lastStartGameMaxMap=maxmapid;
		// A bool renders as True or False, so a two-player offline soccer game on map 0 reads
		// "Online:False_Game:Soccer_Map:0_Player:2".
		string curpage="Online:"+!IsOfflineGame+"_Game:"+GameTypeChoosen+"_Map:"+mapid+"_Player:"+PlayerCount;
		ASGlobal.Instance.TrackPageView(curpage);

		if(IsOfflineGame==false)
		{	ASGlobal.Instance.TrackEvent("Zones",ZoneName,string.Empty,1);
			ClientMainServerConnection cc=Singleton<ClientMainServerConnection>.Instance;
            cc.RequestGame(ZoneName,GameTypeChoosen,PlayerCount,mapid,OnlyJoinAutoTestClientGames);
			// The waiting dialog measures its timeout from this real-time stamp.
			Dialog_WaitForGame.GetComponent<WaitingForGameControl>().startWaitingTime=Time.realtimeSinceStartup;
			SetDialog(Dialog_WaitForGame);
			
			if(TwoPlayerFunSettings.GetFullVersion())
			{	ASGlobal.Instance.TrackEvent("FreeOnline",GameTypeChoosen+"_"+PlayerCount,string.Empty+mapid,1);
			}
		}else
		{	ASGlobal.Instance.TrackEvent("Zones","Offline",string.Empty,1);
			PlayButtonSound();
			// Each panel exists only when its setup dialog was built. Its settings are copied into
			// GARTANEX_LocalGame statics, which outlive the scene load.
			if(Singleton<TankPanelControl>.IsThereInstance())
			{	GARTANEX_LocalGame.Tank_ReflectMode=Singleton<TankPanelControl>.Instance.IsReflectMode();
			}
			if(Singleton<SoccerPanelControl>.IsThereInstance())
			{	GARTANEX_LocalGame.Soccer_BallControlMode=Singleton<SoccerPanelControl>.Instance.IsBallControlMode();
			}	
			if(Singleton<RacePanelControl>.IsThereInstance())
			{	GARTANEX_LocalGame.Race_GripValue=Singleton<RacePanelControl>.Instance.GetGripValue();
				GARTANEX_LocalGame.Race_SpeedValue=Singleton<RacePanelControl>.Instance.GetSpeedValue();
			}
	
			// Random.Range with int arguments excludes the upper bound, so maxmapid+1 makes
			// maxmapid reachable. With maxmapid 2 the map is 0, 1 or 2.
			if(mapid==-1)
			{	mapid=UnityEngine.Random.Range(0,maxmapid+1);
			}
			GARTANEX_LocalGame.GameType=GameTypeChoosen;
			GARTANEX_LocalGame.MapID=mapid;
			
			// Counts other than 2 to 4 leave PlayMode as it was.
			if(PlayerCount==2)
			{	GARTANEX_LocalGame.PlayMode=TwoPlayerFunSettings.PlayerFunMode.Two;
			}else
			if(PlayerCount==3)
			{	GARTANEX_LocalGame.PlayMode=TwoPlayerFunSettings.PlayerFunMode.Three;
			}else
			if(PlayerCount==4)
			{	if(TeamMode)
				    GARTANEX_LocalGame.PlayMode=TwoPlayerFunSettings.PlayerFunMode.Teams;
				else
				   GARTANEX_LocalGame.PlayMode=TwoPlayerFunSettings.PlayerFunMode.Four;
			}
			Application.LoadLevel("LocalGameScene");
			// Putting the waiting dialog on top lets the back and pause handling treat the load as
			// a game being started.
			SetDialog(Dialog_WaitForGame);
		}
	}
	public void ShowCouldNotConnectError()
	{	ShowErrorDialog("Could not connect to Server! Are you connected to the Internet?",false);
	}
	
	/// <summary>
	/// PopDialog removes the top entry first, usually the waiting dialog. Back from the error then
	/// returns to the setup dialog under it.
	/// </summary>
	public void ShowErrorDialog(string error,bool showupdatebutton=false)
	{	ErrorText.text=error;
		DialogError_TryUpdateButton.SetActive(showupdatebutton);
		PopDialog();
		SetDialog(Dialog_Error);
	}
	public void OnRestorePurchases(GameObject button)
	{	ASGlobal.Instance.RestorePurchases();
	}
	
	public void OnPurchaseFullVersion(GameObject button)
	{	PlayButtonSound();
		ASGlobal.Instance.StartPurchase("action424_full");		
	}
	
	public void OnClearRankingDialog(GameObject button)
	{	SetDialog(Dialog_ClearRankings);
	}
	
	public void OnClearRankings(GameObject button)
	{	ClientMainServerConnection cc=Singleton<ClientMainServerConnection>.Instance;
		if(cc!=null)
		{	cc.ResetRankings();
		}
	}
	
	/// <summary>
	/// On pause while waiting for a game, the start is cancelled through OnBackPressed and flagged.
	/// On resume, the flag triggers a fresh StartGame with the stored map values.
	/// </summary>
	public void OnApplicationPause(bool paused)
	{	if(paused)
		{	//exit game loading when minimized
			if(GetCurrentDialog()==Dialog_WaitForGame)
			{	wasStartingGameBeforePause=true;
				OnBackPressed(null);
			}else
			{	wasStartingGameBeforePause=false;
			}
		}else
		{	//a new request and try of game starting
			if(wasStartingGameBeforePause)
			{	StartGame(lastStartGameMap,lastStartGameMaxMap);
			}
			wasStartingGameBeforePause=false;
		}
	}
	
	void Update()
	{	if(Input.GetKeyUp(KeyCode.Escape))
		{	OnBackPressed(null);
		}
		if(Singleton<AutomatedTestController>.IsThereInstance()==false)
		{	
			TwoPlayerFunSettings.UpdateRateTime();
			// The rating prompt can only appear between 0.5 and 1.5 seconds after the level loads,
			// once the rate timer is below zero, and not over the waiting or rating dialog.
			if(Time.timeSinceLevelLoad<1.5f &&
			   Time.timeSinceLevelLoad>0.5f &&
			   TwoPlayerFunSettings.GetRateTimer()<0f
			   && GetCurrentDialog()!=Dialog_WaitForGame
			   && GetCurrentDialog()!=Dialog_RateFilter)
			{	SetDialog(Dialog_RateFilter);
			}
		}
		bool updated=false;
		// Drains all purchases reported since the last frame. The canceled queue is popped once
		// and its result ignored.
		string sku=ASGlobal.Instance.PopNextPurchasedItem();

		while(sku!=null)
		{	if(UpdateBoughtItem(sku,true))
			{	updated=true;
			}	
			sku=ASGlobal.Instance.PopNextPurchasedItem();
		}

		ASGlobal.Instance.PopNextCanceledItem();

		// Refreshes the current dialog only when a purchase changed the version state.
		if(updated)
		{	UpdateAllButtonsAndLists();
		}
		
		ClientMainServerConnection conn=Singleton<ClientMainServerConnection>.Instance;
		
		// While a connection is up, the screen is kept awake and the app keeps running in the
		// background. When it drops, the system settings return, except under automated tests
		// where background running stays on.
		if(!Application.isLoadingLevel)
		{	if(conn==null ||
			   conn.IsClientConnected()==false)
			{	if(neverSleepAndRunInBackground)
				{	neverSleepAndRunInBackground=false;
					if(!Singleton<AutomatedTestController>.IsThereInstance())
					{	Screen.sleepTimeout = SleepTimeout.SystemSetting;
						Application.runInBackground=false;
					}
				}
			}else
			{	if(neverSleepAndRunInBackground==false)
				{	neverSleepAndRunInBackground=true;
					Screen.sleepTimeout = SleepTimeout.NeverSleep;
					Application.runInBackground=true;
				}
			}
		}
		
		//disconnect from main server if connected and no game is started
		//disconnect because the server would timeout if the client is idle for to long
		if(GetCurrentDialog()!=Dialog_WaitForGame &&
		   Time.timeSinceLevelLoad>WaitingForResponseTimeout &&
		   conn!=null &&
		   conn.IsClientConnected() &&
		   conn.GetConnectionIdleTime()>30)
		{	conn.Disconnect();
		}	
	}
			
	/// <summary>
	/// Returns true when SetFullVersion reports true for either known sku. Other skus return false.
	/// </summary>
	bool UpdateBoughtItem(string sku,bool purchased)
	{	bool result=false;
		if(sku=="action424_full")
		{	if(TwoPlayerFunSettings.SetFullVersion(false,true))
			{	result=true;
			}
		}
		if(sku=="action424_full_sp")
		{	if(TwoPlayerFunSettings.SetFullVersion(true,true))
			{	result=true;
			}
		}
		return result;
	}
	
	void UpdateAllButtonsAndLists()
	{	GameObject cur=GetCurrentDialog();
		if(cur!=null)
		{	//update diable lock buttons accordingly
			// Re-sending the disable and enable messages makes the current dialog re-evaluate its
			// lock state after a purchase.
			cur.SendMessage("OnDisable");
			cur.SendMessage("OnEnable");
		}
	}
}
