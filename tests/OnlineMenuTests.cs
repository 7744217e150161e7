/*
 * Walks the online menu in real time against a MainServer listening on its own loopback address at
 * the fixed main-server port. The constructor points prefs at a temp file and deletes it, so no
 * earlier team name or setting leaks in. It then aims the menu and the Europe zone at that address
 * and starts the server before Commands.Start loads the first scene, so the first requests find it
 * listening. Tests go from the zone list through game selection to the waiting dialog, page the
 * ranking list, and check the error when the server goes away. RunUntil polls with an 8 second
 * wall-clock limit.
 */
using System;
using System.Diagnostics;
using System.Linq;
using StandIns;
using UnityEngine;
using Xunit;

// The online menu against the stand-in main server, in real time. Its ports are fixed (MainServerPort is a
// const, ZoneSelectionList pings 25000), so it listens on a loopback address of its own.
[Collection("Engine")]
public class OnlineMenuTests : IDisposable
{
	const string Ip = "127.0.0.37";
	/// <summary>
	/// Searching for 0.3 s and counting down from 1 makes the waiting dialog reach "Starting in 1
	/// seconds" within the polling limit.
	/// </summary>
	readonly MainServer server = new MainServer { SearchSeconds = 0.3, CountdownSeconds = 1, Address = System.Net.IPAddress.Parse(Ip), GameServerIp = Ip };
	readonly Commands c = new Commands();

	public OnlineMenuTests()
	{
		PlayerLoop.Reset();
		PlayerPrefs.FilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "online-menu-test-prefs");
		System.IO.File.Delete(PlayerPrefs.FilePath);
		TwoPlayerFunGlobal.MainServerAddress = Ip;
		// The first Europe entry gets the same address, so the zone ping reaches this server
		// rather than a real host.
		server.Zones["Europe"][0] = Ip;
		OnlineSetupControl.StartMode = OnlineSetupControl.StartModeEnum.FirstStart;
		server.Start(TwoPlayerFunGlobal.MainServerPort);
		Scenes.Register();
		c.Start();
	}

	public void Dispose()
	{
		server.Stop();
		Network.Disconnect();
		PlayerLoop.Reset();
		OnlineSetupControl.StartMode = OnlineSetupControl.StartModeEnum.FirstStart;
	}

	/// <summary>
	/// Returns null while the object does not exist yet, so RunUntil conditions can poll for
	/// dialogs before they open. A found object without a UILabel would still throw.
	/// </summary>
	static string Text(string path) => Commands.Find(path)?.GetComponent<UILabel>().text;

	void RunUntil(Func<bool> done)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!done())
		{
			Assert.True(watch.Elapsed.TotalSeconds < 8, "timed out; screen:\n" + c.Execute("show"));
			c.Execute("wait 0.1");
		}
	}

	void ToGameSelection(string players, string team)
	{
		c.Execute("tap Online/" + players);
		// The ping label ends in "ms" only once a reply has come back for the first zone.
		RunUntil(() => Text("Zone0/Ping")?.EndsWith("ms") == true);
		Assert.Equal("Europe", Text("Zone0/ZoneName"));
		Assert.Equal("Asia", Text("Zone1/ZoneName"));
		c.Execute("tap Zone0");
		RunUntil(() => Text("TankGameButton/PlayerCount") == "0 Players");
		c.Execute("tap TeamNameInput");
		c.Execute("type " + team);
	}

	[Fact]
	public void ZoneListToGameStart()
	{
		// Players3 opens the purchase dialog instead of the zone list, and Escape closes it before
		// the two-player path is taken.
		Assert.Contains("+ [Dialog_PurchaseFullVersion]", c.Execute("tap Online/Players3"));
		c.Execute("key Escape");
		ToGameSelection("Players2", "Test Team");
		c.Execute("tap TankGameButton");
		c.Execute("tap Dialog_TankSetup/Play");
		Assert.StartsWith("Searching for Opponents (", Text("Dialog_WaitForGame/Text"));
		RunUntil(() => Text("Dialog_WaitForGame/Text") == "Starting in 1 seconds");
		RunUntil(() => Application.loadedLevelName == "ClientGameScene");
		Assert.Equal(Ip, GARTANEX_Client.ServerIP);
		Assert.Equal(server.GameServerPort, GARTANEX_Client.ServerPort);
		Assert.Equal(server.GameServerPassword, GARTANEX_Client.Password);
		// Exactly one game must have started. Its single client carries the typed team name and
		// the 2 players chosen by Players2.
		MainServer.StartedGame game = server.Started.Single();
		Assert.Equal("TankFight", game.Game);
		Assert.Equal("Test Team", game.Clients.Single().Teamname);
		Assert.Equal(2, game.Clients.Single().Players);
	}

	[Fact]
	public void RankingPages()
	{
		string[] names = Enumerable.Range(1, 30).Select(i => "Team " + i).ToArray();
		// Thirty teams with points 1000, 970 and so on down to 130. Team 20 is index 19 with 430
		// points, and Team 30 has 130.
		server.ReportResult("Europe", "Soccer", names, names.Select((n, i) => 1000 - i * 30).ToArray());
		ToGameSelection("Players1", "Team 20");
		c.Execute("tap SoccerGameButton");
		c.Execute("tap Dialog_SoccerSetup/RankingButton");
		RunUntil(() => Text("Row1/Position") != "");
		Assert.Equal("Tablet Soccer Ranking", Text("Dialog_RankingPage/Title"));
		// The page opens on the one holding Team 20. Rows 1 to 14 show positions 17 to 30, so
		// position 20 is row 4.
		Assert.Equal("17 of 30", Text("Row1/Position"));
		Assert.Equal("Team 20", Text("Row4/TeamName"));
		Color own = Commands.Find("Row4/HighLightBox").GetComponent<UISprite>().color;
		// Only RGB is compared, so the highlight's alpha does not matter.
		Assert.True(new Color(own.r, own.g, own.b) == Color.yellow);
		// Down from the first page and Last both land on 17, the last full page of 14 rows. Each
		// tap must show its expected first position before the next tap.
		foreach ((string button, string first) in new[] { ("First", "1 of 30"), ("Down", "17 of 30"), ("Up", "1 of 30"), ("Last", "17 of 30") })
		{
			c.Execute("wait 0.2");
			c.Execute("tap " + button);
			RunUntil(() => Text("Row1/Position") == first);
		}
		Assert.Equal("Team 30", Text("Row14/TeamName"));
		// Team 30's 130 points show as 0.13p and 13%.
		Assert.Equal("0.13p", Text("Row14/Point"));
		Assert.Equal("13%", Text("Row14/WinPercent"));
		c.Execute("tap ClearRankingsButton");
		c.Execute("tap Dialog_ClearRankings/ClearRankings");
		// Clearing must leave the Europe/Soccer ranking with 29 of the 30 entries.
		RunUntil(() => server.Rankings[MainServer.Key("Europe", "Soccer")].Count == 29);
	}

	// The server goes away while the ranking page is open; the next page never arrives.
	[Fact]
	public void RankingPageGivesUpWithoutAReply()
	{
		ToGameSelection("Players1", "Team");
		c.Execute("tap TankGameButton");
		c.Execute("tap Dialog_TankSetup/RankingButton");
		// "Europe: 0 teams" shows the first page arrived before the server is stopped.
		RunUntil(() => Text("Dialog_RankingPage/ServerInfo") == "Europe: 0 teams");
		server.Stop();
		c.Execute("wait 0.2");
		c.Execute("tap Down");
		// The request for the next page gets no reply. Eleven seconds lets the menu give up and
		// show the connection error.
		c.Execute("wait 11");
		Assert.Equal("Could not connect to Server! Are you connected to the Internet?", Text("Dialog_Error/ErrorText"));
	}
}
