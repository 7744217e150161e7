/*
 * Builds the OnlineGameSetup menu in code: a camera, the Menu object with OnlineSetupControl, the
 * objects that work beside it and every dialog, each created inactive and stored in the control's
 * fields. Buttons are created with a target object and a message name. Most target the menu, but
 * the ranking page buttons target their dialog and the game buttons target their panel. Free and
 * List attach PFPurchasableItem flags that decide what is locked. RealTimePacer, defined here too,
 * holds frames to the wall clock while the main server connection is open.
 */
using UnityEngine;
using static SceneKit;

// Scene "OnlineGameSetup": the menu of OnlineSetupControl with all its dialogs (built inactive; Start shows the first).
public static class MenuScene
{
	/// <summary>
	/// Set by Build before any helper runs; Dialog, Purchase and Setup use it as parent and as
	/// message target.
	/// </summary>
	static GameObject menu;

	public static void Build()
	{
		Camera();
		menu = new GameObject("Menu");
		OnlineSetupControl c = menu.AddComponent<OnlineSetupControl>();
		c.Button_Sound = new AudioClip { name = "ButtonSound" };
		// The analytics prefab is built in test mode, and the control keeps its GARTANEX_Global
		// component.
		c.googleInterfacePrefab = PlayerLoop.CreatePrefab("GARTANEX_Global", g =>
		{
			g.AddComponent<GoogleAnalyticsV4>();
			g.AddComponent<GARTANEX_Global>().isTestMode = true;
		}).GetComponent<GARTANEX_Global>();
		// The pacer sits on the connection's object and reads the connection through
		// ClientMainServerConnection.Instance.
		new GameObject("ClientMainServerConnection").AddComponent<ClientMainServerConnection>().gameObject.AddComponent<RealTimePacer>();
		new GameObject("SpecialOfferUpdater").AddComponent<SpecialOfferUpdater>();
		Button(menu, "SettingsButton", "Settings", menu, "OnSettings");

		GameObject d = Dialog("Dialog_PlayerCountSelection", "Players");
		d.AddComponent<PlayerCountPanelControl>();
		GameObject group = Child(d, "Local");
		Label(group, "Caption", "Play on this tablet");
		// Players2 to Players5, where Players5 is labelled "2 vs 2"; all of them are free.
		for (int n = 2; n <= 5; n++)
			Free(Button(group, "Players" + n, n == 5 ? "2 vs 2" : n + " Players", menu, "OnLocalPlayerCountSelected"));
		group = Child(d, "Online");
		Label(group, "Caption", "Play online");
		for (int n = 1; n <= 4; n++)
		{
			GameObject b = Button(group, "Players" + n, n + (n == 1 ? " Player" : " Players"), menu, "OnOnlinePlayerCountSelected");
			Free(b);
			// Online, 3 and 4 players on one tablet need the full version.
			PFPurchasableItem item = b.GetComponent<PFPurchasableItem>();
			// This runs after Free has set both flags to false, so calling Free later would unlock
			// 3 and 4 players again.
			item.NeedToPay_OnlineGame = n > 2;
			if (n > 2)
				item.ShowIfNotPurchased = Label(b, "Lock", "paid").gameObject;
		}
		c.Dialog_PlayerCountSelection = d;

		d = c.Dialog_ZoneSelection = Dialog("Dialog_ZoneSelection", "Select a gaming zone");
		// The list's waiting window is a Connecting... label inside the dialog.
		d.AddComponent<ZoneSelectionList>().WaitingForResponseWindow = Label(d, "Waiting", "Connecting...").gameObject;
		for (int i = 0; i < 8; i++)
		{
			// Eight zone buttons, Zone0 to Zone7, with no text and no target object of their own;
			// their three labels start empty.
			ZoneButton z = Button(d, "Zone" + i, null, null, "OnZoneButtonPressed", 0f, -i).AddComponent<ZoneButton>();
			z.UIZoneName = Label(z.gameObject, "ZoneName", "");
			z.UIPlayer = Label(z.gameObject, "Players", "");
			z.UIPing = Label(z.gameObject, "Ping", "");
		}

		d = c.Dialog_GameSelection = Dialog("Dialog_GameSelection", "");
		GameSelectionPanelControl games = d.AddComponent<GameSelectionPanelControl>();
		// Child 0 is the title label because Dialog creates Title before anything else.
		games.TitleLabel = d.transform.GetChild(0).GetComponent<UILabel>();
		games.TeamNameInput = Child(d, "TeamNameInput");
		Label(games.TeamNameInput, "Caption", "Team name");
		// The input's label and the panel's TeamnameLabel are the same label.
		games.TeamNameInput.AddComponent<UIInput>().label = games.TeamnameLabel = Label(games.TeamNameInput, "TeamName", "");
		games.GameGrid = Add<UIGrid>(d, "Games");
		games.TankGameButton = GameButton(games, "TankGameButton", "Tank Fight");
		games.RaceGameButton = GameButton(games, "RaceGameButton", "Car Race");
		games.SoccerGameButton = GameButton(games, "SoccerGameButton", "Tablet Soccer");
		// The random game button is named MultiGameCompetitionButton.
		games.RandomGameButton = GameButton(games, "MultiGameCompetitionButton", "Random Game");

		d = c.Dialog_WaitForGame = Dialog("Dialog_WaitForGame", "");
		d.AddComponent<WaitingForGameControl>().Text = Label(d, "Text", "");

		d = c.Dialog_TankSetup = Dialog("Dialog_TankSetup", "Tank Fight");
		TankPanelControl tank = d.AddComponent<TankPanelControl>();
		// Maps get ids 0 to 3 in this order.
		tank.MapSelection = List(d, "Maps", "Map", "Arena", "Bunkers", "Maze", "Islands");
		tank.ReflectShotsCheckBox = Checkbox(d, "ReflectShots", "Reflect shots");
		tank.RankingButton = Setup(d, "OnTankFightPlay");

		d = c.Dialog_SoccerSetup = Dialog("Dialog_SoccerSetup", "Tablet Soccer");
		SoccerPanelControl soccer = d.AddComponent<SoccerPanelControl>();
		soccer.BallControlCheckBox = Checkbox(d, "BallControl", "Ball control");
		soccer.RankingButton = Setup(d, "OnSoccerPlay");

		d = c.Dialog_RaceSetup = Dialog("Dialog_RaceSetup", "Car Race");
		RacePanelControl race = d.AddComponent<RacePanelControl>();
		race.TracksSelection = List(d, "Tracks", "Track", "Oval", "Square", "Oval 2", "Square 2");
		race.SpeedSlider = Slider(d, "Speed", "Speed");
		race.GripSlider = Slider(d, "Grip", "Grip");
		race.RankingButton = Setup(d, "OnCarRacePlay");

		d = c.Dialog_AllGameCompetitionSetup = Dialog("Dialog_AllGameCompetitionSetup", "Random Game");
		Setup(d, "OnMultiGamePlay");

		d = Dialog("Dialog_RankingPage", "");
		RankingPage ranking = c.Dialog_RankingPage = d.AddComponent<RankingPage>();
		ranking.Title = d.transform.GetChild(0).GetComponent<UILabel>();
		ranking.RankingServerInfo = Label(d, "ServerInfo", "");
		// 16 rows, the page size the client asks the main server for.
		for (int i = 0; i <= 16; i++)
		{
			// Row0 is the header with captions and Row1 to Row16 start empty, giving 17 rows;
			// Commands drops empty rows and marks the own row from HighLightBox's colour.
			RankingEntry row = Add<RankingEntry>(d, "Row" + i, 0f, -i);
			bool head = i == 0;
			row.Position = Label(row.gameObject, "Position", head ? "Rank" : "");
			row.TeamName = Label(row.gameObject, "TeamName", head ? "Team" : "");
			row.Point = Label(row.gameObject, "Point", head ? "Points" : "");
			row.Games = Label(row.gameObject, "Games", head ? "Games" : "");
			row.WinPercent = Label(row.gameObject, "WinPercent", head ? "Win %" : "");
			row.HighLightBox = Add<UISprite>(row.gameObject, "HighLightBox").gameObject;
		}
		foreach (string page in new[] { "First", "Up", "Center", "Down", "Last" })
			Button(d, page, page, d, "OnRankingButton");
		Button(d, "ClearRankingsButton", "Clear rankings", menu, "OnClearRankingDialog");

		d = Dialog("Dialog_Settings", "Settings");
		SettingsPanelControl settings = d.AddComponent<SettingsPanelControl>();
		settings.PlaySoundCheckbox = Checkbox(d, "Sound", "Sound", menu, "OnSoundChanged");
		settings.PurchaseFullVersion = Button(d, "PurchaseFullVersion", "Buy the full version", menu, "OnPurchaseFullVersion");
		settings.RestorePurchasese = Button(d, "RestorePurchases", "Restore purchases", menu, "OnRestorePurchases");
		c.Dialog_Settings = d;

		// Error, rate filter and exit dialogs are built without a Back button.
		d = c.Dialog_Error = Dialog("Dialog_Error", "Error", false);
		c.ErrorText = Label(d, "ErrorText", "");
		c.DialogError_TryUpdateButton = Button(d, "TryUpdate", "Update", menu, "OnTryUpdate");
		Button(d, "OK", "OK", menu, "OnErrorOk");

		// Both purchase dialogs share one layout and differ only in their text.
		c.Dialog_PurchaseFullVersion = Purchase("Dialog_PurchaseFullVersion", "This needs the full version.");
		c.Dialog_PurchaseFullVersionInvite = Purchase("Dialog_PurchaseFullVersionInvite", "Get the full version: all maps and tracks, no ads.");

		d = c.Dialog_ClearRankings = Dialog("Dialog_ClearRankings", "Clear your team's rankings?");
		Button(d, "ClearRankings", "Clear", menu, "OnClearRankings");

		// Holds only its title and Back button.
		c.Dialog_RatingDialog = Dialog("Dialog_RatingDialog", "Rate the game");

		d = c.Dialog_RateFilter = Dialog("Dialog_RateFilter", "How do you like the game?", false);
		d.AddComponent<RateDialog>();
		GameObject stars = Child(d, "Stars");
		// Star1 to Star5 are checkboxes under Stars; UIRateStars gets the Rate button's UIButton.
		for (int i = 1; i <= 5; i++)
			Checkbox(stars, "Star" + i, i + (i == 1 ? " star" : " stars"));
		stars.AddComponent<UIRateStars>().rateButton = Button(d, "Rate", "Rate", menu, "OnRateButtonPressed").GetComponent<UIButton>();
		Button(d, "Never", "Never", menu, "OnRateNeverPressed");
		Button(d, "Already", "Already rated", menu, "OnRateAllreadyPressed");
		Button(d, "Later", "Another time", menu, "OnRateAnotherTimePressed");

		d = c.Dialog_Exit = Dialog("Dialog_Exit", "Exit the game?", false);
		Button(d, "Exit", "Exit", menu, "OnExitPressed");
		Button(d, "Cancel", "Cancel", menu, "OnBackPressed");
	}

	// A dialog: title label first, Back to OnBackPressed unless back is false; inactive until shown.
	static GameObject Dialog(string name, string title, bool back = true)
	{
		GameObject d = Child(menu, name);
		Label(d, "Title", title);
		if (back)
			Button(d, "Back", "Back", menu, "OnBackPressed");
		d.SetActive(false);
		return d;
	}

	static GameObject Purchase(string name, string text)
	{
		GameObject d = Dialog(name, "Full version");
		Label(d, "Text", text);
		Button(d, "Purchase", "Purchase", menu, "OnPurchaseFullVersion");
		Button(d, "Restore", "Restore purchases", menu, "OnRestorePurchases");
		return d;
	}

	// The buttons every game setup has: Ranking (online only) and Play; returns the ranking button.
	static GameObject Setup(GameObject d, string play)
	{
		// Play is created before the ranking button, which is returned.
		Button(d, "Play", "Play", menu, play);
		return Button(d, "RankingButton", "Ranking", menu, "OnShowRanking");
	}

	static GameObject GameButton(GameSelectionPanelControl games, string name, string text)
	{
		GameObject b = Button(games.GameGrid.gameObject, name, text, games.gameObject, "OnGameButtonPressed");
		b.AddComponent<GameSelectionButton>().PlayerCountLabel = Label(b, "PlayerCount", "");
		return b;
	}

	static void Free(GameObject go)
	{
		PFPurchasableItem item = go.AddComponent<PFPurchasableItem>();
		// Both flags false: free in local and online games.
		item.NeedToPay_LocalGame = item.NeedToPay_OnlineGame = false;
	}

	// A single-select list whose element ids are the map ids 0..n-1; the first two are free, the others paid in local games.
	static ASSingleSelectList List(GameObject d, string name, string prefix, params string[] items)
	{
		ASSingleSelectList list = Add<ASSingleSelectList>(d, name);
		for (int i = 0; i < items.Length; i++)
		{
			GameObject e = Child(list.gameObject, prefix + i, 0f, -i);
			Label(e, "Label", items[i]);
			ASListElement element = e.AddComponent<ASListElement>();
			element.Identifier = i.ToString();
			// The selection highlight and the lock label start hidden.
			element.SelectionHighlight = Label(e, "Highlight", "selected").gameObject;
			element.SelectionHighlight.SetActive(false);
			PFPurchasableItem item = e.AddComponent<PFPurchasableItem>();
			// Maps 0 and 1 are free; from 2 on they need paying in local games only.
			item.NeedToPay_LocalGame = i >= 2;
			item.NeedToPay_OnlineGame = false;
			item.ShowIfNotPurchased = Label(e, "Lock", "paid").gameObject;
			item.ShowIfNotPurchased.SetActive(false);
		}
		return list;
	}
}

// The engine runs in real time, the stand-in loop as fast as it can: while the main server connection is open (or
// opening), frames are paced to the wall clock, so the server's replies and timers line up with the menu's clock.
public class RealTimePacer : MonoBehaviour
{
	/// <summary>
	/// Wall-clock time since this component was created.
	/// </summary>
	readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
	/// <summary>
	/// wall is where the engine's time should be on the wall clock; -1 means not yet synced.
	/// </summary>
	double wall = -1, lastReal;

	void Update()
	{
		// step is how far the engine's time moved since the last frame.
		double step = Time.realtimeSinceStartup - lastReal, now = clock.Elapsed.TotalSeconds;
		lastReal = Time.realtimeSinceStartup;
		// Resync when not connected, on the first frame, or when more than 0.25 s behind, so lost
		// time is never made up.
		if (!ClientMainServerConnection.Instance.IsClientConnected() || wall < 0 || now - wall > 0.25)
			wall = now;
		else if ((wall += step) > now)
			System.Threading.Thread.Sleep((int)((wall - now) * 1000));
	}
}
