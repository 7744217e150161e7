// Stand-in for Unity's UnityEngine.Input, Touch, TouchPhase and KeyCode (not the real engine).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode { None = 0, Return = 13, Escape = 27, RightArrow = 275, LeftArrow = 276 }

	public struct Touch
	{
		public int fingerId { get; internal set; }
		public Vector2 position { get; internal set; }
		public TouchPhase phase { get; internal set; }
		internal bool endPending;
	}

	public static class Input
	{
		static readonly List<Touch> active = new List<Touch>();
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>(), upPending = new HashSet<KeyCode>();

		public static Touch[] touches => active.ToArray();
		public static Vector3 mousePosition { get; private set; }

		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyUp(KeyCode key) => up.Contains(key);

		// Mouse button 0 mirrors the touch with finger id 0, as a desktop build sees a single pointer.
		public static bool GetMouseButton(int button) => button == 0 && Find(0) is int i && i >= 0 && active[i].phase != TouchPhase.Ended;
		public static bool GetMouseButtonDown(int button) => button == 0 && Find(0) is int i && i >= 0 && active[i].phase == TouchPhase.Began;
		public static bool GetMouseButtonUp(int button) => button == 0 && Find(0) is int i && i >= 0 && active[i].phase == TouchPhase.Ended;

		static int Find(int fingerId) => active.FindIndex(t => t.fingerId == fingerId);

		// Puts a finger down at a screen position (pixels, origin bottom-left) or moves a held one.
		public static void SetTouch(int fingerId, Vector2 position)
		{
			int i = Find(fingerId);
			if (i < 0 || active[i].phase == TouchPhase.Ended)
			{
				if (i >= 0)
					active.RemoveAt(i);
				active.Add(new Touch { fingerId = fingerId, position = position, phase = TouchPhase.Began });
			}
			else
			{
				Touch t = active[i];
				if (t.position != position && t.phase != TouchPhase.Began)
					t.phase = TouchPhase.Moved;
				t.position = position;
				active[i] = t;
			}
			if (fingerId == 0)
				mousePosition = position;
		}

		// Lifts a finger; a finger that went down in this frame is lifted in the next, so Began is seen.
		public static void ReleaseTouch(int fingerId)
		{
			int i = Find(fingerId);
			if (i < 0)
				return;
			Touch t = active[i];
			if (t.phase == TouchPhase.Began)
				t.endPending = true;
			else
				t.phase = TouchPhase.Ended;
			active[i] = t;
		}

		// GetKeyUp is true for exactly one frame after release; a key pressed and released in one frame goes up in the next.
		public static void PressKey(KeyCode key)
		{
			if (held.Add(key))
				down.Add(key);
		}

		public static void ReleaseKey(KeyCode key)
		{
			if (!held.Contains(key))
				return;
			if (down.Contains(key))
				upPending.Add(key);
			else
			{
				held.Remove(key);
				up.Add(key);
			}
		}

		// Called by the frame loop once at the end of every frame.
		public static void EndFrame()
		{
			active.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
			for (int i = 0; i < active.Count; i++)
			{
				Touch t = active[i];
				t.phase = t.endPending ? TouchPhase.Ended : TouchPhase.Stationary;
				t.endPending = false;
				active[i] = t;
			}
			down.Clear();
			up.Clear();
			foreach (KeyCode k in upPending)
			{
				held.Remove(k);
				up.Add(k);
			}
			upPending.Clear();
		}
	}
}
