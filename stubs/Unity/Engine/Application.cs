// Stand-in for Unity's UnityEngine.Application, RuntimePlatform, Time, Debug and UnityException (not the real engine).
using System;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public static class Application
	{
		public static int loadedLevel { get; internal set; }
		public static string loadedLevelName { get; internal set; } = "";
		public static bool isLoadingLevel { get; internal set; }
		public static RuntimePlatform platform { get { return PlayerLoop.Platform; } }
		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; } = -1;

		public static void LoadLevel(int index) { PlayerLoop.RequestLevel(index); }
		public static void LoadLevel(string name) { PlayerLoop.RequestLevel(PlayerLoop.SceneIndex(name)); }
		public static void Quit() { PlayerLoop.QuitRequested = true; }
		public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }
	}

	// Simulated clock: it advances only by the frames PlayerLoop runs (realtimeSinceStartup ignores timeScale).
	public static class Time
	{
		internal static double now, fixedNow, real, levelStart;
		internal static float delta;
		internal static bool inFixed;

		public static float time { get { return (float)(inFixed ? fixedNow : now); } }
		public static float fixedTime { get { return (float)fixedNow; } }
		public static bool inFixedTimeStep { get { return inFixed; } }
		public static float deltaTime { get { return inFixed ? fixedDeltaTime : delta; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float realtimeSinceStartup { get { return (float)real; } }
		public static float timeSinceLevelLoad { get { return (float)(now - levelStart); } }
		public static float timeScale { get; set; } = 1f;
	}

	// Every log line goes to standard error, so standard output stays free for the program's own output.
	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
	}

	public class UnityException : Exception
	{
	}
}
