// Stand-in for Unity's immediate-mode UnityEngine.GUI, GUILayout and GUIStyle (not the real engine): nothing is drawn.
namespace UnityEngine
{
	public class GUIStyle
	{
	}

	public static class GUI
	{
		// Text the start has typed; the next GUI.TextField call returns it instead of its current value, then it is used up.
		public static string TypedText { get; set; }

		public static string TextField(Rect position, string text)
		{
			if (TypedText == null)
				return text;
			text = TypedText;
			TypedText = null;
			return text;
		}
	}

	public static class GUILayout
	{
		public static void BeginHorizontal()
		{
		}

		public static void EndHorizontal()
		{
		}

		public static void BeginVertical()
		{
		}

		public static void BeginVertical(GUIStyle style)
		{
		}

		public static void EndVertical()
		{
		}
	}
}
