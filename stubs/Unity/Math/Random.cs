// Stand-in for Unity's UnityEngine.Random (not the real engine).
namespace UnityEngine
{
	public static class Random
	{
		static int s = System.Environment.TickCount;
		static System.Random rng = new System.Random(s);
		public static int seed
		{
			get { return s; }
			set { s = value; rng = new System.Random(value); }
		}
		/// <summary>
		/// Never reaches 1 here, unlike Unity's value, whose range includes 1.
		/// </summary>
		public static float value { get { return (float)rng.NextDouble(); } }
		public static float Range(float min, float max) { return min + (max - min) * value; }
		public static int Range(int min, int max) { return min < max ? rng.Next(min, max) : min; }
	}
}
