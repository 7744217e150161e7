// Stand-in for Unity's UnityEngine.Screen and SleepTimeout (not the real engine).
namespace UnityEngine
{
	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		public static int width { get; set; } = 1024;
		public static int height { get; set; } = 768;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}
}
