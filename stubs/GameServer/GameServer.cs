// Stand-in for the game server (GARTANEX_Server's A42Server code, not in this project): it takes the clients of the games the
// stand-in main server starts (in the same process, through MainServer.GameStarted), lets them log in with Client_Login (or
// watch with Client_WatchingClientLogin and the room number), runs a plain simulation of the assigned game, mirrors it with
// the RPCs and state packets that the game's output and input syncs read, and reports the result to MainServer.ReportResult.
// A login that no started game expects gets a game of DefaultGame of its own (bots fill empty places).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using StandIns;
using UnityEngine;

public class GameServer
{
	public class Member
	{
		public NetworkPlayer Player;
		public string Uuid, Name;
		public int LocalPlayers = 1;
		public bool Watcher, LoggedIn, Left;
	}

	public static readonly NetworkViewID SceneView = NetworkViewID.Scene(1);
	public readonly NetworkServer Net;
	public readonly MainServer Main;
	public string DefaultGame = "TankFight", Zone = "Europe", Address = "127.0.0.1", Password;
	public float GameSeconds = 120, StartWait = GARTANEX_Server.MaxWaitForGameStartTime;
	public int PointLimit = 3;
	public readonly List<Room> Rooms = new List<Room>();
	readonly ConcurrentQueue<MainServer.StartedGame> started = new ConcurrentQueue<MainServer.StartedGame>();
	int lastRoom;
	volatile bool running = true;

	public GameServer(int port, string password, MainServer main)
	{
		Password = password;
		Net = new NetworkServer(port, password);
		Main = main;
		if (main != null)
			main.GameStarted += started.Enqueue;
		new Thread(() =>
		{
			Stopwatch clock = Stopwatch.StartNew();
			double next = 0;
			while (running)
			{
				next += 0.02;
				try
				{
					lock (this)
						Step(0.02f);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("Game server: " + e);
				}
				int sleep = (int)((next - clock.Elapsed.TotalSeconds) * 1000);
				if (sleep > 0)
					Thread.Sleep(sleep);
			}
		}) { IsBackground = true }.Start();
	}

	public void Stop()
	{
		running = false;
		Net.Stop();
	}

	Room Open(string game, string zone, string competition, string map, List<Member> members)
	{
		Room r = game == "Soccer" ? new SoccerRoom() : game == "CarRace" ? (Room)new RaceRoom() : new TankRoom();
		r.Server = this;
		r.ID = ++lastRoom;
		r.Game = game;
		r.Zone = zone;
		r.Competition = competition;
		r.MapID = int.TryParse(map, out int id) ? id : 0;
		r.Members = members;
		Rooms.Add(r);
		Console.WriteLine("Room " + r.ID + ": " + game + " for " + string.Join(", ", members.Select(m => m.Name)) + "; watch code " + Address + ";" + Net.Port + ";" + Password + ";" + r.ID);
		return r;
	}

	void Step(float dt)
	{
		while (started.TryDequeue(out MainServer.StartedGame s))
			Open(s.Game, s.Zone, s.Competition, s.MapID, s.Clients.Select(c => new Member { Uuid = c.Uuid, Name = c.Teamname ?? "Team", LocalPlayers = Math.Max(1, c.Players) }).ToList());
		while (Net.Poll(out NetworkServer.Message m))
		{
			Room room = Rooms.Find(r => r.Members.Any(x => x.LoggedIn && x.Player == m.Sender));
			switch (m.Name)
			{
				case "Client_Login":
					string uuid = (string)m.Args[0];
					Member me = Rooms.SelectMany(r => r.Members).FirstOrDefault(x => x.Uuid == uuid && !x.LoggedIn && !x.Watcher);
					if (me == null)
						Open(DefaultGame, Zone, DefaultGame, null, new List<Member> { (me = new Member { Uuid = uuid, Name = "Player" }) });
					me.Player = m.Sender;
					me.LoggedIn = true;
					break;
				case "Client_WatchingClientLogin":
					Room watched = Rooms.Find(r => "" + r.ID == ((string)m.Args[0]).Trim());
					if (watched == null)
					{
						Net.CloseConnection(m.Sender);
						break;
					}
					Member w = new Member { Player = m.Sender, Watcher = true, LoggedIn = true, Name = "Watcher" };
					watched.Members.Add(w);
					if (watched.Started)
						watched.Create(w);
					break;
				case "OnPlayerDisconnected":
					if (room != null)
						room.Members.First(x => x.LoggedIn && x.Player == m.Sender).Left = true;
					break;
				case "OnPlayerConnected":
					break;
				default:
					room?.Receive(m);
					break;
			}
		}
		foreach (Room r in Rooms.ToList())
			r.Tick(dt);
		Rooms.RemoveAll(r => r.Done);
	}
}

// One game: waits for its players' logins (at most StartWait seconds), creates the game on every client, runs it, shows the results.
public abstract class Room
{
	public GameServer Server;
	public int ID, MapID;
	public string Game, Zone, Competition;
	public List<GameServer.Member> Members;
	public NetworkViewID View;
	public bool Started, Finished, Done;
	protected bool Running;
	protected float Time, TimeLeft, TextFor;
	float waited, sendIn, finishedFor;
	public static readonly Color[] Colors = { new Color(0.9f, 0.2f, 0.2f), new Color(0.2f, 0.4f, 0.95f), new Color(0.2f, 0.8f, 0.2f), new Color(0.95f, 0.85f, 0.1f) };

	protected readonly System.Random rng = new System.Random();
	protected float Rnd() => (float)rng.NextDouble();
	protected NetworkServer Net => Server.Net;
	protected IEnumerable<GameServer.Member> Online => Members.Where(m => m.LoggedIn && !m.Left);
	protected IEnumerable<GameServer.Member> Players => Members.Where(m => !m.Watcher);
	protected int TotalPlayers => Math.Max(2, Players.Sum(m => m.LocalPlayers));

	public static Vector3 V(Color c) => new Vector3(c.r, c.g, c.b);
	protected static Color TeamColor(int team) => Colors[team % Colors.Length];

	public void ToAll(string rpc, params object[] args)
	{
		foreach (GameServer.Member m in Online)
			Net.RPC(m.Player, View, rpc, args);
	}

	public void CentralText(string text, bool show = true, bool blink = false) => ToAll("Client_SetCentralText", text, show, blink, true, 1f);

	public void Tick(float dt)
	{
		if (!Started)
		{
			waited += dt;
			if (Players.All(m => m.LoggedIn) || waited > Server.StartWait && Players.Any(m => m.LoggedIn))
			{
				Started = true;
				View = Net.AllocateViewID();
				TimeLeft = Server.GameSeconds;
				Setup();
				foreach (GameServer.Member m in Online)
					Create(m);
			}
			else if (waited > Server.StartWait)
				Done = true;
			return;
		}
		Time += dt;
		if (!Finished)
		{
			if (TextFor > 0 && (TextFor -= dt) <= 0)
				CentralText("", false);
			Update(dt);
		}
		else if ((finishedFor += dt) > GARTANEX_Server.DisconnectPlayersAfterGameFinished)
		{
			foreach (GameServer.Member m in Online)
				Net.CloseConnection(m.Player);
			Done = true;
		}
		if (Players.All(m => m.Left || !m.LoggedIn))
			Done = true;
		if ((sendIn -= dt) <= 0)
		{
			sendIn = 1f / 15f;
			foreach (GameServer.Member m in Online)
			{
				BitStream s = new BitStream(true);
				WritePrefix(s);
				short left = (short)Mathf.Max(0, Mathf.CeilToInt(TimeLeft));
				s.Serialize(ref left);
				WriteObjects(s);
				bool gameEvent = false;
				s.Serialize(ref gameEvent);
				Net.SendState(m.Player, View, s);
			}
			Sent();
		}
	}

	public void Create(GameServer.Member m)
	{
		Net.RPC(m.Player, GameServer.SceneView, "CreateGameReceiver", Game, TotalPlayers, MapID, View, false, Rotation);
		AddObjects(m);
		if (!m.Watcher)
			AddControls(m);
	}

	protected virtual float Rotation => 0f;
	protected virtual void WritePrefix(BitStream s) { }
	protected virtual void Sent() { }
	protected abstract void Setup();
	protected abstract void AddObjects(GameServer.Member m);
	protected abstract void AddControls(GameServer.Member m);
	protected abstract void Update(float dt);
	public abstract void Receive(NetworkServer.Message m);
	// The objects' part of the state packet: count, then id, type and data of each.
	protected abstract void WriteObjects(BitStream s);

	// Encodes a game-local position as GameObjectSync/PositionOnlySync decode it: shorts 0..2999 across the allowed box.
	public static void WritePosition(BitStream s, Vector2 p, Vector2 center, float size)
	{
		short x = (short)Mathf.RoundToInt((p.x - center.x + size * 0.5f) / size * 2999f);
		short y = (short)Mathf.RoundToInt((p.y - center.y + size * 0.5f) / size * 2999f);
		s.Serialize(ref x);
		s.Serialize(ref y);
	}

	public static void WriteAngle(BitStream s, float degrees)
	{
		short r = (short)Mathf.RoundToInt(Mathf.Repeat(degrees, 360f) / 360f * 2999f);
		s.Serialize(ref r);
	}

	public static void Header(BitStream s, int id, int type)
	{
		char c = (char)id, t = (char)type;
		s.Serialize(ref c);
		s.Serialize(ref t);
	}

	// Ends the game: teams (name, uuid, colour, result text, value; higher is better) are placed, shown on the results board and reported.
	protected void Finish(List<(string name, string uuid, Color color, string result, float value, bool left)> teams)
	{
		Finished = true;
		List<(string name, string uuid, Color color, string result, float value, bool left)> order = teams.OrderBy(t => t.left).ThenByDescending(t => t.value).ToList();
		List<string> names = new List<string>(), uuids = new List<string>();
		List<int> points = new List<int>();
		for (int i = 0; i < order.Count; i++)
		{
			var t = order[i];
			int place = order.FindIndex(o => o.value == t.value && o.left == t.left) + 1;
			float beaten = t.left ? -order.Count + 1 : order.Count(o => o.left || o.value < t.value) + 0.5f * (order.Count(o => !o.left && o.value == t.value) - 1);
			float ranking = beaten / Mathf.Max(1, order.Count - 1);
			ToAll("RPC_SetScorePlaceText", i, place + ".", t.name, t.result, (ranking >= 0 ? "+" : "") + ranking.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture), t.left ? "left" : "", V(t.color));
			if (t.uuid != null)
			{
				names.Add(t.name);
				uuids.Add(t.uuid);
				points.Add(Mathf.RoundToInt(ranking * 1000));
			}
		}
		ToAll("Client_StartMoveResultsToFinalPosition");
		ToAll("Client_AllowToExit");
		if (!(this is SoccerRoom))
			ToAll("Client_SetGameFinished");
		Console.WriteLine("Room " + ID + " finished: " + string.Join(", ", order.Select(t => t.name + " " + t.result)));
		if (names.Count > 0)
			Server.Main?.ReportResult(Zone, Competition, names.ToArray(), points.ToArray(), uuids.ToArray());
	}
}

// A player's vehicle (tank, car, soccer player) or a bot's; Input is the view of the owner's input sync once it reported.
public class Vehicle
{
	public int ID, Team, Local;
	public GameServer.Member Owner;
	public NetworkViewID Input;
	public Vector2 Pos;
	public bool Ready, Bot;
	public bool Left => Owner != null && Owner.Left;
	public string Name => Bot ? "Bot " + ID : Owner.Name;
}

// A game of vehicles: one for each local player of each member (the member's index is the team), bots added by the game.
public abstract class Room<T> : Room where T : Vehicle, new()
{
	protected readonly List<T> Vehicles = new List<T>();
	protected virtual int FirstID => 0;
	protected virtual string InputReceiverRPC => "Server_AddInputReceiver";
	protected bool AllReady => Vehicles.All(v => v.Ready || v.Left);

	// Adds the players' vehicles, the teams folded into the first teams; returns the number of members.
	protected int AddPlayers(int teams = int.MaxValue)
	{
		int team = 0;
		foreach (GameServer.Member m in Players)
		{
			for (int i = 0; i < m.LocalPlayers; i++)
				Vehicles.Add(new T { ID = Vehicles.Count + FirstID, Team = team % teams, Local = i, Owner = m });
			team++;
		}
		return team;
	}

	protected void AddBot(int team) => Vehicles.Add(new T { ID = Vehicles.Count + FirstID, Team = team, Bot = true, Ready = true });

	protected void ToInput(T v, string rpc, params object[] args)
	{
		if (v.Input != NetworkViewID.unassigned && !v.Owner.Left)
			Net.RPC(v.Owner.Player, v.Input, rpc, args);
	}

	protected void ToInputs(string rpc, params object[] args)
	{
		foreach (T v in Vehicles)
			ToInput(v, rpc, args);
	}

	protected override void AddControls(GameServer.Member m)
	{
		foreach (T v in Vehicles.Where(v => v.Owner == m))
			Net.RPC(m.Player, View, "Client_AddInputControl", Controls(v));
	}

	// Client_AddInputControl's arguments (the tank's and the car's: the tank's input with a fire button).
	protected virtual object[] Controls(T v) => new object[] { v.Local, v.Owner.LocalPlayers == 2 ? v.Local * 3 : v.Local, this is TankRoom, V(TeamColor(v.Team)), V(v.Local == 0 ? Color.black : Color.white), false, v.ID };

	public override void Receive(NetworkServer.Message m)
	{
		if (m.Name == InputReceiverRPC)
		{
			T added = Vehicles.Find(x => x.Owner != null && x.Owner.Player == m.Sender && x.Local == (int)m.Args[1]);
			if (added == null)
				return;
			added.Input = (NetworkViewID)m.Args[0];
			ToInput(added, "Client_AllowToSendData");
			InputAdded(added);
			return;
		}
		T v = Vehicles.Find(x => x.Input == m.View && x.Input != NetworkViewID.unassigned && x.Owner.Player == m.Sender);
		if (v != null)
			Receive(v, m);
	}

	protected virtual void InputAdded(T v) => ToInput(v, "SetMode", (int)(Finished ? VehicleControls.Mode.Finished : Running ? VehicleControls.Mode.Play : VehicleControls.Mode.WaitReady));
	// A message from the vehicle's input sync.
	protected abstract void Receive(T v, NetworkServer.Message m);
}
