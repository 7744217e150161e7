// Stand-in for Unity's UnityEngine.Animation (not the real engine): remembers which clip plays, nothing moves.
namespace UnityEngine
{
	public class Animation : Behaviour
	{
		string playing;
		public bool isPlaying => playing != null;

		public bool Play() => Play("");
		public bool Play(string name)
		{
			playing = name;
			return true;
		}

		public void Stop() => playing = null;

		public void Rewind()
		{
		}
	}
}
