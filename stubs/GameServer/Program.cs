// Starts the stand-in main server and the stand-in game server in one process until it is killed:
//   dotnet run --project stubs/GameServer [-- options]
// --port N             game server TCP port (25002, what the main server's StartGame names)
// --password P         the password StartGame hands out and the game server asks for (standin)
// --main-port N        main server TCP port (25001); --udp-port N its UDP ping echo port (25000)
// --search-seconds S   main server's search time before a game starts with whoever waits (3)
// --game NAME          game for a login no started game expects, e.g. a client started with --scene ClientGameScene (TankFight, Soccer, CarRace)
// --game-seconds S     time limit of a game (120); --point-limit N hits or goals that win (3)
using System;
using System.Threading;
using StandIns;

public static class GameServerMain
{
	public static void Main(string[] args)
	{
		MainServer main = new MainServer();
		int port = 25002, mainPort = TwoPlayerFunGlobal.MainServerPort, udpPort = 25000;
		string password = "standin", game = "TankFight";
		float seconds = 120;
		int limit = 3;
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			string v = args[i + 1];
			switch (args[i])
			{
				case "--port": port = int.Parse(v); break;
				case "--password": password = v; break;
				case "--main-port": mainPort = int.Parse(v); break;
				case "--udp-port": udpPort = int.Parse(v); break;
				case "--search-seconds": main.SearchSeconds = double.Parse(v); break;
				case "--game": game = v; break;
				case "--game-seconds": seconds = float.Parse(v); break;
				case "--point-limit": limit = int.Parse(v); break;
				default: throw new ArgumentException("unknown option " + args[i]);
			}
		}
		main.GameServerPort = port;
		main.GameServerPassword = password;
		TankRoom.LoadMaps();
		GameServer server = new GameServer(port, password, main) { DefaultGame = game, GameSeconds = seconds, PointLimit = limit };
		main.Start(mainPort, udpPort);
		Console.WriteLine("Main server stand-in on 127.0.0.1:" + mainPort + ", game server stand-in on 127.0.0.1:" + port + " (password " + password + ")");
		Thread.Sleep(Timeout.Infinite);
	}
}
