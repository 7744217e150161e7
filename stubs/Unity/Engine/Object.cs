// Stand-in for Unity's UnityEngine.Object (not the real engine).
using System;

namespace UnityEngine
{
	public class Object
	{
		string objName;
		internal bool destroyed;

		public virtual string name { get { return objName; } set { objName = value; } }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool Alive(Object o) { return !(o is null) && !o.destroyed; }

		// Like Unity, a destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b)
		{
			if (a is null)
				return !Alive(b);
			if (b is null)
				return !Alive(a);
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return Alive(o); }

		internal Object ShallowCopy() { return (Object)MemberwiseClone(); }

		public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, false, Vector3.zero, Quaternion.identity); }

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Cloner.Clone(original, true, position, rotation);
		}

		public static void Destroy(Object obj, float t = 0f) { PlayerLoop.ScheduleDestroy(obj, t); }

		public static void DontDestroyOnLoad(Object target)
		{
			// A target that is neither a GameObject nor a Component leaves go null and throws
			// here, while Unity accepts any Object, assets included.
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			go.transform.Root.gameObject.keep = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = PlayerLoop.FindAll(type, true);
			return all.Length > 0 ? all[0] : null;
		}

		public static Object[] FindObjectsOfType(Type type) { return PlayerLoop.FindAll(type, false); }
	}
}
