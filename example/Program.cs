using System;
using UnityEngine;

// The start: plays the engine's part (scenes, frame loop, a person's input) and no more.
public static class Program
{
	public static int Main(string[] args)
	{
		string scene = null;
		bool auto = false;
		// The main server: --main-server HOST or MAIN_SERVER_ADDRESS, loopback by default (the stand-in of stubs/MainServer).
		TwoPlayerFunGlobal.MainServerAddress = Environment.GetEnvironmentVariable("MAIN_SERVER_ADDRESS") ?? "127.0.0.1";
		for (int i = 0; i < args.Length; i++)
			switch (args[i])
			{
				case "--scene" when i + 1 < args.Length:
					scene = args[++i];
					break;
				case "--main-server" when i + 1 < args.Length:
					TwoPlayerFunGlobal.MainServerAddress = args[++i];
					break;
				case "--watch":
					ClientGameScene.Watcher = true;
					scene = "ClientGameScene";
					break;
				case "--auto":
					auto = true;
					break;
				case "--prefs" when i + 1 < args.Length:
					PlayerPrefs.FilePath = args[++i];
					break;
				default:
					Console.Error.WriteLine("unknown option " + args[i]);
					return 2;
			}
		Scenes.Register();
		Commands commands = new Commands();
		if (auto)
			ClientGameScene.Automate();
		Console.Write(commands.Start(scene));
		// The automated test client plays without commands, in real time, until it quits.
		while (auto && !PlayerLoop.QuitRequested)
		{
			string changes = commands.Execute("wait 0.1");
			Console.Write(changes.StartsWith("(no change)") ? "" : changes);
			System.Threading.Thread.Sleep(Network.isClient ? 0 : 100);
		}
		string line;
		while (!PlayerLoop.QuitRequested && (line = Console.ReadLine()) != null)
		{
			if (Console.IsInputRedirected && line.Trim().Length > 0)
				Console.WriteLine("> " + line.Trim());
			Console.Write(commands.Execute(line));
		}
		return 0;
	}
}
