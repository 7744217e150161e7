using System;
using UnityEngine;

// The start: plays the engine's part (scenes, frame loop, a person's input) and no more.
public static class Program
{
	public static int Main(string[] args)
	{
		string scene = null;
		for (int i = 0; i + 1 < args.Length; i += 2)
			switch (args[i])
			{
				case "--scene":
					scene = args[i + 1];
					break;
				case "--prefs":
					PlayerPrefs.FilePath = args[i + 1];
					break;
				default:
					Console.Error.WriteLine("unknown option " + args[i]);
					return 2;
			}
		Scenes.Register();
		Commands commands = new Commands();
		Console.Write(commands.Start(scene));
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
