/*
 * Runs the client game scene in real time against an in-process MainServer and GameServer on
 * loopback, driving it through Commands and reading the screen as text. Each test resets the
 * PlayerLoop on construction. Dispose disconnects, resets the loop again and puts
 * OnlineSetupControl.StartMode back to FirstStart, so the next test in the Engine collection
 * starts from the menu's first state. Static client settings are set before the scene starts and
 * restored in finally blocks. Progress is checked by polling the screen with RunUntil, which fails
 * with a screen dump once its wall-clock limit passes.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using StandIns;
using UnityEngine;
using Xunit;

// An online tank game against both stand-in servers on free loopback ports, in real time.
[Collection("Engine")]
public class OnlineGameTests : IDisposable
{
	public OnlineGameTests() { PlayerLoop.Reset(); }
	public void Dispose()
	{
		Network.Disconnect();
		PlayerLoop.Reset();
		OnlineSetupControl.StartMode = OnlineSetupControl.StartModeEnum.FirstStart;
	}

	/// <summary>
	/// Binding port 0 lets the OS pick an unused loopback port. The port is read from the bound
	/// endpoint and the listener is stopped, so the server can bind it next.
	/// </summary>
	static int FreePort()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	/// <summary>
	/// Joins every line of the Commands snapshot with newlines. Assertions search this text, and
	/// timeouts print it.
	/// </summary>
	static string Screen() => string.Join("\n", Commands.Snapshot().Select(l => l.line));

	/// <summary>
	/// The condition is checked before each 0.1 s step, so a condition that already holds costs no
	/// wait. The limit is Stopwatch wall time, not game time.
	/// </summary>
	static void RunUntil(Commands c, Func<bool> done, float seconds)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!done())
		{
			Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out; screen:\n" + Screen());
			c.Execute("wait 0.1");
		}
	}

	[Fact]
	public void WatcherWhoseCodeFailsGoesBackToTheMenu()
	{
		Scenes.Register();
		ClientGameScene.Watcher = true;
		// The text after the semicolon is not a port, so the watcher cannot connect. After 15 s
		// the scene must be back on OnlineGameSetup with the connection error shown.
		GARTANEX_WatchingClient.WatchingClientCode = "127.0.0.1;no port";
		try
		{
			Commands c = new Commands();
			Assert.Contains("Waiting for Connection", c.Start("ClientGameScene"));
			c.Execute("wait 15");
			Assert.Equal("OnlineGameSetup", Application.loadedLevelName);
			Assert.Contains("Could not connect to Server", Screen());
		}
		finally
		{
			// Restoring both statics keeps later tests from starting ClientGameScene as a watcher.
			ClientGameScene.Watcher = false;
			GARTANEX_WatchingClient.WatchingClientCode = string.Empty;
		}
	}

	[Fact]
	public void OnlineTankGamePlaysToTheResultsAndReportsTheRanking()
	{
		TankRoom.LoadMaps();
		MainServer main = new MainServer();
		int gamePort = FreePort();
		// A 6 second game with a point limit of 1 keeps the round, and so the wait for results,
		// short.
		GameServer server = new GameServer(gamePort, "secret", main) { GameSeconds = 6, PointLimit = 1 };
		main.Start(FreePort(), FreePort());
		try
		{
			GARTANEX_Client.ServerIP = "127.0.0.1";
			GARTANEX_Client.ServerPort = gamePort;
			GARTANEX_Client.Password = "secret";
			ClientMainServerConnection.ClientUUID = "test-uuid";
			Scenes.Register();
			Commands c = new Commands();
			string first = c.Start("ClientGameScene");
			Assert.True(first.Contains("Waiting for") || first.Contains("Ready"), first);
			RunUntil(c, () => Screen().Contains("  Ready"), 10);
			Assert.Contains("Ping", Screen());
			c.Execute("tap Ready");
			RunUntil(c, () => Screen().Contains("Go!"), 5);
			// Picks the tank that has ControllerInput set, the one the held Forward and tapped
			// Fire commands move.
			Transform tank = UnityEngine.Object.FindObjectsOfType(typeof(TankPhysics)).Cast<TankPhysics>().First(t => t.ControllerInput != null).transform;
			Vector3 start = tank.position;
			c.Execute("hold Forward");
			c.Execute("tap Fire");
			c.Execute("wait 1.5");
			// After 1.5 s of holding Forward, the tank must be more than 5 units from where the
			// round began.
			Assert.True((tank.position - start).magnitude > 5f, "the tank did not move from " + start);
			RunUntil(c, () => Screen().Contains("Continue"), 15);
			string results = Screen();
			Assert.Contains("1.", results);
			Assert.Contains("Player", results);
			Assert.Contains("Bot 1", results);
			// The UUID set before the scene started must be in the main server's Europe/TankFight
			// ranking, showing the game server reported the result.
			Assert.Contains("test-uuid", string.Join(",", main.Rankings[MainServer.Key("Europe", "TankFight")].Select(e => e.Uuid)));
			c.Execute("release Forward");
			c.Execute("tap Continue");
			c.Execute("wait 0.5");
			Assert.Equal("OnlineGameSetup", Application.loadedLevelName);
			// Continue returns to setup in ShowRanking mode and leaves the network. Dispose later
			// sets the mode back to FirstStart.
			Assert.Equal(OnlineSetupControl.StartModeEnum.ShowRanking, OnlineSetupControl.StartMode);
			Assert.False(Network.isClient);
		}
		finally
		{
			server.Stop();
			main.Stop();
		}
	}
}
