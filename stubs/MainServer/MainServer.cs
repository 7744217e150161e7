// Stand-in for the game's main server (not part of this project): a loopback TCP server speaking the
// protocol of MainServerConnection and MessageRoot (client->server EncryptStream seed 42424242,
// server->client seed 123, frames of an Int32 length and a MessageRoot), plus the UDP echo that
// UDP_Ping times. It answers from its own state: zones, waiting clients, started games and results.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace StandIns
{
	public class MainServer
	{
		public class Client
		{
			public string Uuid, Teamname, Zone, Game, MapID;
			public int Players;
			public double Since, LastSeen;
			public bool Matched;
			internal TcpClient tcp;
			internal Stream output;
		}

		public class Entry
		{
			public string Name, Uuid;
			public int Points, Games;
		}

		// Competition is the requested key (TankFight, CarRace, Soccer or All), Game the one to play.
		public class StartedGame
		{
			public string Zone, Competition, Game, MapID;
			public List<Client> Clients;
			public double StartAt;
		}

		public static readonly string[] Games = { "TankFight", "CarRace", "Soccer" };
		public int ClientVersion = 3, CountdownSeconds = 3, GameServerPort = 25002;
		public double SearchSeconds = 3, IdleSeconds = 60;
		public string GameServerIp = "127.0.0.1", GameServerPassword = "standin";
		// Any 127.x.x.x works on Linux; tests use another one than a running stand-in's.
		public IPAddress Address = IPAddress.Loopback;
		public Dictionary<string, List<string>> Zones = new Dictionary<string, List<string>> { ["Europe"] = new List<string> { "127.0.0.1" }, ["Asia"] = new List<string> { "127.0.0.2" } };
		// Results per "zone/competition"; Points are scaled by 1000 (a won game is worth 1000).
		public readonly Dictionary<string, List<Entry>> Rankings = new Dictionary<string, List<Entry>>();
		public readonly List<StartedGame> Started = new List<StartedGame>();
		public event Action<StartedGame> GameStarted;

		readonly List<Client> clients = new List<Client>();
		readonly List<StartedGame> starting = new List<StartedGame>();
		readonly Stopwatch clock = Stopwatch.StartNew();
		readonly Random random = new Random();
		TcpListener listener;
		UdpClient udp;
		volatile bool running;

		double Now => clock.Elapsed.TotalSeconds;

		public static string Key(string zone, string game)
		{
			return zone + "/" + (game ?? "All");
		}

		public void Start(int port = TwoPlayerFunGlobal.MainServerPort, int udpPort = 25000)
		{
			running = true;
			listener = new TcpListener(Address, port);
			listener.Start();
			Run(() =>
			{
				while(running)
				{
					TcpClient tcp = listener.AcceptTcpClient();
					Run(() => Serve(tcp));
				}
			});
			try
			{
				udp = new UdpClient(new IPEndPoint(Address, udpPort));
				Run(() =>
				{
					while(running)
					{
						IPEndPoint from = null;
						byte[] data = udp.Receive(ref from);
						udp.Send(data, data.Length, from);
					}
				});
			}
			catch(SocketException e)
			{
				Console.Error.WriteLine("UDP ping port " + udpPort + " not available: " + e.Message);
			}
			Run(() =>
			{
				while(running)
				{
					lock(this)
						Tick();
					Thread.Sleep(50);
				}
			});
		}

		public void Stop()
		{
			running = false;
			listener.Stop();
			udp?.Close();
			lock(this)
				foreach(Client c in clients)
					c.tcp.Close();
		}

		static void Run(Action body)
		{
			new Thread(() =>
			{
				try
				{
					body();
				}
				catch(Exception)
				{
				}
			}) { IsBackground = true }.Start();
		}

		void Serve(TcpClient tcp)
		{
			Client c = new Client { tcp = tcp, output = new EncryptStream(123, tcp.GetStream()), LastSeen = Now };
			lock(this)
				clients.Add(c);
			try
			{
				BinaryReader input = new BinaryReader(new EncryptStream(42424242, tcp.GetStream()));
				while(running)
				{
					MessageRoot m = MessageRoot.Read(new BinaryReader(new MemoryStream(input.ReadBytes(input.ReadInt32()))));
					lock(this)
					{
						c.LastSeen = Now;
						try
						{
							Handle(c, m);
						}
						catch(Exception e)
						{
							Send(c, "GeneralServerError", "Main server error: " + e.Message);
						}
					}
				}
			}
			catch(Exception)
			{
			}
			lock(this)
				clients.Remove(c);
			tcp.Close();
			Console.WriteLine("Client " + c.Uuid + " (" + c.Teamname + ") disconnected");
		}

		void Send(Client c, string name, object data)
		{
			MemoryStream body = new MemoryStream();
			new MessageRoot(name) { Data = data }.Write(new BinaryWriter(body));
			try
			{
				BinaryWriter w = new BinaryWriter(c.output);
				w.Write((int)body.Length);
				w.Write(body.ToArray());
			}
			catch(Exception)
			{
				c.tcp.Close();
			}
		}

		static string Get(Dictionary<string, object> d, string key)
		{
			return d != null && d.TryGetValue(key, out object v) ? (string)v : null;
		}

		void Handle(Client c, MessageRoot m)
		{
			Dictionary<string, object> d = m.Data as Dictionary<string, object>;
			if(c.Uuid == null && m.MessageName != "RequestClientConnection" && m.MessageName != "ReportResult")
				return;
			switch(m.MessageName)
			{
			case "RequestClientConnection":
				if(int.Parse(Get(d, "ClientVersion")) < ClientVersion)
				{
					Send(c, "ClientOutOfDate", null);
					return;
				}
				c.Uuid = Get(d, "LastUUID") ?? Guid.NewGuid().ToString();
				c.Teamname = Get(d, "Teamname") ?? c.Teamname;
				Send(c, "ConnectionAccepted", c.Uuid);
				Console.WriteLine("Client " + c.Uuid + " (" + c.Teamname + ") connected");
				break;
			case "GetZones":
				Dictionary<string, object> zones = new Dictionary<string, object>();
				foreach(KeyValuePair<string, List<string>> z in Zones)
					zones[z.Key] = new Dictionary<string, object> { ["ClientCount"] = "" + ZonePlayers(z.Key, null), ["ServerIPs"] = z.Value.Cast<object>().ToList() };
				Send(c, "ZonesList", zones);
				break;
			case "RequestGamePlayerCounts":
				c.Zone = (string)m.Data;
				Dictionary<string, object> counts = new Dictionary<string, object>();
				foreach(string g in Games.Append("All"))
					counts[g] = "" + ZonePlayers(c.Zone, g);
				Send(c, "ZonesGamePlayerCounts", counts);
				break;
			case "UpdateTeamname":
				c.Teamname = (string)m.Data;
				break;
			case "RequestGame":
				c.Zone = Get(d, "Zone");
				if(!Zones.TryGetValue(c.Zone, out List<string> ips) || !ips.Contains(GameServerIp))
				{
					Send(c, "NoServersError", null);
					return;
				}
				c.Game = Get(d, "Game") ?? "All";
				c.MapID = Get(d, "MapID");
				c.Players = int.Parse(Get(d, "LocalPlayerCount"));
				c.Since = Now;
				c.Matched = false;
				Send(c, "WaitForGameStart", new Dictionary<string, object> { ["IsGameReady"] = "false" });
				break;
			case "RequestRanking":
				Send(c, "RankingResponse", Ranking(c, Get(d, "Zone"), Get(d, "Game"), int.Parse(Get(d, "MaxResults")), int.Parse(Get(d, "StartOffset") ?? "-1")));
				break;
			case "ResetRankings":
				foreach(List<Entry> list in Rankings.Values)
					list.RemoveAll(e => Mine(c, e));
				break;
			case "ReportResult":
				ReportResult(Get(d, "Zone"), Get(d, "Game"), Strings(d["Names"]), Strings(d["Points"]).Select(int.Parse).ToArray(), d.ContainsKey("UUIDs") ? Strings(d["UUIDs"]) : null);
				break;
			default:
				Send(c, "GeneralServerError", "Unknown message " + m.MessageName);
				break;
			}
		}

		static string[] Strings(object list)
		{
			return ((List<object>)list).Cast<string>().ToArray();
		}

		static bool Mine(Client c, Entry e)
		{
			return e.Uuid != null ? e.Uuid == c.Uuid : e.Name == c.Teamname;
		}

		// Players of a zone (and competition, or all): connected clients in it and started games.
		int ZonePlayers(string zone, string game)
		{
			int n = 0;
			foreach(Client c in clients)
				if(c.Zone == zone && (game == null || c.Game == game))
					n += Math.Max(c.Players, 1);
			foreach(StartedGame s in Started)
				if(s.Zone == zone && (game == null || s.Competition == game))
					n += s.Clients.Sum(c => c.Players);
			return n;
		}

		// Pages of max rows start at multiples of max (so the client's Up and Down, which step by its row
		// count, never reach the commands): StartOffset -1 is the client's own page, -2 the last one.
		Dictionary<string, object> Ranking(Client c, string zone, string game, int max, int offset)
		{
			List<Entry> list = Sorted(Key(zone, game));
			int me = list.FindIndex(e => Mine(c, e));
			if(offset == -1)
				offset = me;
			if(offset == -2)
				offset = list.Count - 1;
			offset = Math.Max(0, Math.Min(offset, list.Count - 1));
			offset -= offset % max;
			List<Entry> page = list.Skip(offset).Take(max).ToList();
			return new Dictionary<string, object>
			{
				["Participants"] = "" + list.Count, ["CurrentOffset"] = "" + offset, ["MyIndex"] = "" + me,
				["RankingInfoText"] = zone + ": " + list.Count + " teams",
				["Ranks"] = page.Select((e, i) => (object)("" + (offset + i + 1))).ToList(),
				["Names"] = page.Select(e => (object)e.Name).ToList(),
				["Points"] = page.Select(e => (object)("" + e.Points)).ToList(),
				["GamesPlayed"] = page.Select(e => (object)("" + e.Games)).ToList()
			};
		}

		List<Entry> Sorted(string key)
		{
			if(!Rankings.TryGetValue(key, out List<Entry> list))
				Rankings[key] = list = new List<Entry>();
			list.Sort((a, b) => b.Points != a.Points ? b.Points.CompareTo(a.Points) : a.Games.CompareTo(b.Games));
			return list;
		}

		// For the game server: one played game of a competition (TankFight, CarRace, Soccer or All) in
		// a zone, points per team scaled by 1000; uuids (optional) are those of GARTANEX_Client's login.
		public void ReportResult(string zone, string game, string[] names, int[] points, string[] uuids = null)
		{
			lock(this)
			{
				List<Entry> list = Sorted(Key(zone, game));
				for(int i = 0; i < names.Length; i++)
				{
					string uuid = uuids?[i];
					Entry e = list.Find(x => uuid != null ? x.Uuid == uuid : x.Uuid == null && x.Name == names[i]);
					if(e == null)
						list.Add(e = new Entry { Name = names[i], Uuid = uuid });
					e.Name = names[i];
					e.Points += points[i];
					e.Games++;
				}
				StartedGame s = Started.Find(x => x.Zone == zone && x.Competition == (game ?? "All"));
				Started.Remove(s);
			}
		}

		// Waiting clients of one zone and competition form a game (up to 4 players) once it is full or
		// the first has searched SearchSeconds; after the countdown each gets StartGame.
		void Tick()
		{
			foreach(IGrouping<string, Client> g in clients.Where(c => c.Game != null && !c.Matched).GroupBy(c => Key(c.Zone, c.Game)).ToList())
			{
				if(g.Sum(c => c.Players) < 4 && Now - g.Min(c => c.Since) < SearchSeconds)
					continue;
				StartedGame s = new StartedGame { Zone = g.First().Zone, Competition = g.First().Game, Clients = new List<Client>(), StartAt = Now + CountdownSeconds };
				s.Game = s.Competition == "All" ? Games[random.Next(Games.Length)] : s.Competition;
				s.MapID = g.First().MapID;
				foreach(Client c in g.OrderBy(c => c.Since))
					if(s.Clients.Count == 0 || s.Clients.Sum(x => x.Players) + c.Players <= 4)
					{
						c.Matched = true;
						s.Clients.Add(c);
						Send(c, "WaitForGameStart", new Dictionary<string, object> { ["IsGameReady"] = "true", ["SecondsLeft"] = "" + CountdownSeconds });
					}
				starting.Add(s);
			}
			foreach(StartedGame s in starting.Where(s => s.StartAt <= Now).ToList())
			{
				starting.Remove(s);
				s.Clients.RemoveAll(c => !clients.Contains(c));
				foreach(Client c in s.Clients)
				{
					Send(c, "StartGame", new Dictionary<string, object> { ["Ip"] = GameServerIp, ["Port"] = "" + GameServerPort, ["Password"] = GameServerPassword });
					c.Game = null;
				}
				if(s.Clients.Count == 0)
					continue;
				s.StartAt = Now;
				Started.Add(s);
				Console.WriteLine("StartGame " + s.Zone + " " + s.Game + " map " + (s.MapID ?? "any") + ": " + string.Join(", ", s.Clients.Select(c => c.Teamname + " (" + c.Players + ")")));
				GameStarted?.Invoke(s);
			}
			Started.RemoveAll(s => Now - s.StartAt > 600);
			foreach(Client c in clients)
				if(c.Game == null && Now - c.LastSeen > IdleSeconds)
					c.tcp.Close();
		}
	}
}
