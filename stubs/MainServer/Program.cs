// Starts the stand-in main server (see MainServer.cs) until it is killed:
//   dotnet run --project stubs/MainServer [-- options]
// --port N                    TCP port (25001 = TwoPlayerFunGlobal.MainServerPort)
// --udp-port N                UDP ping echo port (25000, the port ZoneSelectionList pings)
// --address IP                loopback address to listen on (127.0.0.1; the start's --main-server names it)
// --game-server ip:port:pass  the game server StartGame names (127.0.0.1:25002:standin)
// --client-version N          lowest ClientVersion accepted (3, the client's; 4 makes it out of date)
// --zones "Name=ip,ip;..."    zones and their server IPs (Europe=127.0.0.1;Asia=127.0.0.2; "" = none);
//                             a zone has servers only if it lists the game server's ip (Asia has none)
// --search-seconds S          search time before a game starts with whoever waits (3)
// --countdown N               seconds of "Starting in N seconds" (3)
// --demo-teams N              made-up ranking entries "Team 01".. per zone and competition (0)
using System;
using System.Linq;
using System.Threading;
using StandIns;

MainServer server = new MainServer();
int port = TwoPlayerFunGlobal.MainServerPort, udpPort = 25000, teams = 0;
for(int i = 0; i + 1 < args.Length; i += 2)
{
	string v = args[i + 1];
	switch(args[i])
	{
	case "--port": port = int.Parse(v); break;
	case "--udp-port": udpPort = int.Parse(v); break;
	case "--address": server.Address = System.Net.IPAddress.Parse(v); break;
	case "--client-version": server.ClientVersion = int.Parse(v); break;
	case "--search-seconds": server.SearchSeconds = double.Parse(v); break;
	case "--countdown": server.CountdownSeconds = int.Parse(v); break;
	case "--demo-teams": teams = int.Parse(v); break;
	case "--game-server":
		string[] p = v.Split(':');
		server.GameServerIp = p[0];
		server.GameServerPort = int.Parse(p[1]);
		server.GameServerPassword = p[2];
		break;
	case "--zones":
		server.Zones = v.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(z => z.Split('=')).ToDictionary(z => z[0], z => z[1].Split(',', StringSplitOptions.RemoveEmptyEntries).ToList());
		break;
	default: throw new ArgumentException("unknown option " + args[i]);
	}
}
foreach(string zone in server.Zones.Keys)
	foreach(string game in MainServer.Games.Append("All"))
		server.Rankings[MainServer.Key(zone, game)] = Enumerable.Range(1, teams).Select(t => new MainServer.Entry { Name = "Team " + t.ToString("00"), Games = 1 + t * 7 % 12, Points = t * 37 % 101 * 10 * (1 + t * 7 % 12) }).ToList();
server.Start(port, udpPort);
Console.WriteLine("Main server stand-in on " + server.Address + ":" + port + ", UDP pings on " + udpPort + ", zones: " + string.Join(", ", server.Zones.Keys));
Thread.Sleep(Timeout.Infinite);
