// Stand-in for Unity's UnityEngine.Component, Behaviour and MonoBehaviour (not the real engine).
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public void SendMessage(string methodName, object value = null) { gameObject.SendMessage(methodName, value); }
	}

	public class Behaviour : Component
	{
		internal bool on = true;

		public bool enabled
		{
			get { return on; }
			set
			{
				if (on == value)
					return;
				on = value;
				PlayerLoop.Sync(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		// awoken: Awake ran; notified: OnEnable ran and OnDisable not since; started: Start ran.
		internal bool awoken, notified, started;

		public Coroutine StartCoroutine(IEnumerator routine) { return PlayerLoop.StartRoutine(this, routine); }

		public static void print(object message) { Debug.Log(message); }
	}
}
