// Stand-in for the engine's scene loading and frame loop; UnityEngine.PlayerLoop is this stand-in's own API (not the real engine), driven by the start.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
		static readonly List<Coroutine> routines = new List<Coroutine>();
		static readonly List<(Object obj, double due)> doomed = new List<(Object, double)>();
		static readonly Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();
		static int prefabDepth, pendingLevel = -1, frame;
		static bool suspended;

		public static bool QuitRequested { get; set; }
		public static RuntimePlatform Platform { get; set; } = RuntimePlatform.LinuxPlayer;
		// False: like Unity, an exception in a script message or coroutine is logged and the loop goes on.
		public static bool RethrowExceptions { get; set; }

		// The scene's index is the registration order; build creates its objects (they get Awake/OnEnable after it returns).
		public static int RegisterScene(string name, Action build)
		{
			scenes.Add((name, build));
			return scenes.Count - 1;
		}

		// Creates a prefab asset: the root and every GameObject made during build live outside the scene.
		public static GameObject CreatePrefab(string name, Action<GameObject> build = null)
		{
			prefabDepth++;
			try
			{
				GameObject go = new GameObject(name);
				build?.Invoke(go);
				return go;
			}
			finally
			{
				prefabDepth--;
			}
		}

		public static void RunFrame(float deltaTime)
		{
			if (pendingLevel >= 0)
				LoadPending();
			frame++;
			Time.delta = deltaTime * Time.timeScale;
			Time.real += deltaTime;
			Time.now += Time.delta;
			Time.inFixed = true;
			// Unity caps the time a frame may catch up with Time.maximumDeltaTime, but this loop
			// has no cap: a 1 s frame with fixedDeltaTime 0.02 runs 50 FixedUpdate passes.
			while (Time.fixedNow + Time.fixedDeltaTime <= Time.now + 1e-7)
			{
				Time.fixedNow += Time.fixedDeltaTime;
				StartAll();
				Each("FixedUpdate");
			}
			Time.inFixed = false;
			Network.Pump();
			StartAll();
			Each("Update");
			ResumeRoutines();
			Each("LateUpdate");
			// OnGUI runs once a frame here, while Unity calls it once per GUI event, so at least
			// twice a frame for layout and repaint.
			Each("OnGUI");
			DestroyDue();
			Input.EndFrame();
			if (pendingLevel >= 0)
				LoadPending();
		}

		public static void Run(float seconds, float deltaTime = 1f / 60f)
		{
			for (int n = (int)Math.Ceiling(seconds / deltaTime - 1e-4); n > 0; n--)
				RunFrame(deltaTime);
		}

		// Forgets all scenes, objects (they compare == null afterwards, without messages) and time.
		public static void Reset()
		{
			foreach (GameObject go in objects)
			{
				go.destroyed = true;
				foreach (Component c in go.components)
					c.destroyed = true;
			}
			objects.Clear();
			scenes.Clear();
			routines.Clear();
			doomed.Clear();
			prefabDepth = frame = 0;
			pendingLevel = -1;
			suspended = QuitRequested = Time.inFixed = false;
			Time.now = Time.fixedNow = Time.real = Time.levelStart = Time.delta = 0;
			Time.timeScale = 1f;
			Time.fixedDeltaTime = 0.02f;
			Application.loadedLevel = 0;
			Application.loadedLevelName = "";
			Application.isLoadingLevel = false;
		}

		internal static void Register(GameObject go)
		{
			go.asset = prefabDepth > 0;
			objects.Add(go);
		}

		internal static int SceneIndex(string name) { return scenes.FindIndex(s => s.name == name); }

		internal static void RequestLevel(int index)
		{
			if (index < 0 || index >= scenes.Count)
			{
				Debug.LogError("Level " + index + " is not registered");
				return;
			}
			pendingLevel = index;
			Application.isLoadingLevel = true;
		}

		static void LoadPending()
		{
			int index = pendingLevel;
			pendingLevel = -1;
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && go.transform.parent is null && !go.keep && !go.IsAsset)
					Kill(go);
			doomed.RemoveAll(d => d.obj.destroyed);
			Application.loadedLevel = index;
			Application.loadedLevelName = scenes[index].name;
			Time.levelStart = Time.now;
			suspended = true;
			try
			{
				scenes[index].build();
			}
			finally
			{
				suspended = false;
			}
			foreach (GameObject go in objects.ToArray())
				foreach (Component c in go.components.ToArray())
					Sync(c);
			Application.isLoadingLevel = false;
			SendToAll("OnLevelWasLoaded", index);
		}

		// Sends a message to every script on every live GameObject (also used by other stand-ins).
		internal static void SendToAll(string message, object arg)
		{
			foreach (GameObject go in objects.ToArray())
				if (go.Live)
					go.SendMessage(message, arg);
		}

		internal static Object[] FindAll(Type type, bool first)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in objects)
			{
				if (first && found.Count > 0)
					break;
				if (!go.Live)
					continue;
				if (type.IsInstanceOfType(go))
					found.Add(go);
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c) && !c.destroyed)
						found.Add(c);
			}
			Array typed = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++)
				typed.SetValue(found[i], i);
			return (Object[])typed;
		}

		// Brings a script's Awake/OnEnable/OnDisable in line with its object's state, as Unity does.
		internal static void Sync(Component c)
		{
			if (!(c is MonoBehaviour mb) || suspended || mb.destroyed)
				return;
			if (mb.gameObject.Live && !mb.awoken)
			{
				mb.awoken = true;
				Call(mb, "Awake", null);
			}
			bool on = mb.gameObject.Live && mb.enabled && !mb.destroyed;
			if (on && !mb.notified)
			{
				mb.notified = true;
				Call(mb, "OnEnable", null);
			}
			else if (!on && mb.notified)
			{
				mb.notified = false;
				Call(mb, "OnDisable", null);
			}
			if (!mb.gameObject.Live)
				StopRoutines(mb);
		}

		internal static void SyncTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				Sync(c);
			foreach (Transform t in go.transform.children.ToArray())
				SyncTree(t.gameObject);
		}

		static void StartAll()
		{
			for (bool any = true; any;)
			{
				any = false;
				foreach (GameObject go in objects.ToArray())
					foreach (Component c in go.components.ToArray())
						if (c is MonoBehaviour mb && !mb.started && mb.awoken && mb.enabled && !mb.destroyed && go.Live)
						{
							mb.started = any = true;
							Call(mb, "Start", null);
						}
			}
		}

		static void Each(string message)
		{
			foreach (GameObject go in objects.ToArray())
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour mb && mb.started && mb.enabled && !mb.destroyed && go.Live)
						Call(mb, message, null);
		}

		static MethodInfo[] Lookup(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out MethodInfo[] found))
				return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1)
						list.Add(m);
			return methods[(type, name)] = list.ToArray();
		}

		// Calls the named method with no argument, or with arg when it takes one; an IEnumerator result runs as a coroutine.
		internal static void Call(MonoBehaviour mb, string name, object arg)
		{
			MethodInfo best = null;
			foreach (MethodInfo m in Lookup(mb.GetType(), name))
			{
				ParameterInfo[] ps = m.GetParameters();
				bool fits = ps.Length == 1 && (arg is null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg));
				if (fits && arg != null || ps.Length == 0 && arg is null)
				{
					best = m;
					break;
				}
				if (best is null && (fits || ps.Length == 0))
					best = m;
			}
			if (best is null)
				return;
			try
			{
				object result = best.Invoke(mb, best.GetParameters().Length == 1 ? new[] { arg } : null);
				if (result is IEnumerator e)
					mb.StartCoroutine(e);
			}
			catch (TargetInvocationException x)
			{
				Report(x.InnerException);
			}
		}

		static void Report(Exception x)
		{
			if (RethrowExceptions)
				ExceptionDispatchInfo.Capture(x).Throw();
			Console.Error.WriteLine("Exception: " + x);
		}

		internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (!owner.gameObject.Live)
			{
				Debug.LogError("Coroutine couldn't be started because " + owner.name + " is inactive");
				return null;
			}
			Coroutine c = new Coroutine { owner = owner };
			c.stack.Push(routine);
			routines.Add(c);
			Step(c);
			return c;
		}

		static void StopRoutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in routines)
				if (ReferenceEquals(c.owner, owner))
					c.done = true;
		}

		// Runs a coroutine to its next yield: WaitForSeconds waits by Time.time, an IEnumerator runs nested, a Coroutine is waited for, anything else means the next frame.
		static void Step(Coroutine c)
		{
			c.frame = frame;
			try
			{
				while (c.stack.Count > 0 && !c.done)
				{
					IEnumerator e = c.stack.Peek();
					if (!e.MoveNext())
					{
						c.stack.Pop();
						continue;
					}
					if (e.Current is IEnumerator inner)
					{
						c.stack.Push(inner);
						continue;
					}
					if (e.Current is WaitForSeconds w)
						c.until = Time.now + w.seconds;
					c.waitFor = e.Current as Coroutine;
					return;
				}
			}
			catch (Exception x)
			{
				Report(x);
			}
			c.done = true;
			foreach (Coroutine waiting in routines.ToArray())
				if (waiting.waitFor == c && !waiting.done)
				{
					waiting.waitFor = null;
					Step(waiting);
				}
		}

		static void ResumeRoutines()
		{
			foreach (Coroutine c in routines.ToArray())
			{
				if (c.done || c.frame == frame || Time.now < c.until - 1e-7 || c.waitFor != null && !c.waitFor.done)
					continue;
				c.waitFor = null;
				Step(c);
			}
			routines.RemoveAll(c => c.done);
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			if (!(obj is null))
				doomed.Add((obj, Time.now + delay));
		}

		static void DestroyDue()
		{
			for (int i = 0; i < doomed.Count;)
			{
				if (doomed[i].due > Time.now + 1e-7)
				{
					i++;
					continue;
				}
				Object obj = doomed[i].obj;
				doomed.RemoveAt(i);
				Kill(obj);
				i = 0;
			}
		}

		// Destroys now: OnDisable and OnDestroy for scripts that got OnEnable and Awake, children too.
		static void Kill(Object obj)
		{
			if (obj.destroyed)
				return;
			// A Transform passed on its own matches none of the branches below and is ignored
			// without a message, while Unity logs an error and refuses to destroy it.
			if (obj is GameObject go)
			{
				foreach (Component c in go.components.ToArray())
					KillComponent(c);
				foreach (Transform t in go.transform.children.ToArray())
					Kill(t.gameObject);
				go.destroyed = true;
				objects.Remove(go);
				go.transform.parent?.children.Remove(go.transform);
			}
			else if (obj is Component c && !(obj is Transform))
			{
				KillComponent(c);
				c.gameObject.components.Remove(c);
			}
			else if (!(obj is Component))
				obj.destroyed = true;
		}

		static void KillComponent(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				StopRoutines(mb);
				if (mb.notified)
				{
					mb.notified = false;
					Call(mb, "OnDisable", null);
				}
				if (mb.awoken)
					Call(mb, "OnDestroy", null);
			}
			c.destroyed = true;
		}
	}
}
