// Stand-in for the engine's object copying behind Object.Instantiate (not the real engine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	// Copies a whole hierarchy. Component fields are copied (not [NonSerialized] ones); references into the
	// hierarchy, also inside arrays, List<> and [Serializable] classes, point at the copies; arrays, lists and those classes are new; other
	// reference-type fields keep what the new component's initializer made, if anything.
	internal static class Cloner
	{
		static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

		internal static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
		{
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src is null)
			{
				Object copy = original.ShallowCopy();
				copy.destroyed = false;
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = Copy(src, null, map);
			root.name = src.name + "(Clone)";
			root.transform.localPosition = place ? position : src.transform.position;
			root.transform.localRotation = place ? rotation : src.transform.rotation;
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component c && !(c is Transform))
					CopyFields(c, pair.Value, map);
			PlayerLoop.SyncTree(root);
			return map[original];
		}

		static GameObject Copy(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.name);
			go.active = src.active;
			go.tag = src.tag;
			Transform t = go.transform, st = src.transform;
			map[src] = go;
			map[st] = t;
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			if (!(parent is null))
				t.Attach(parent, false, false);
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed)
					continue;
				Component k = (Component)Activator.CreateInstance(c.GetType(), true);
				k.gameObject = go;
				if (c is Behaviour b)
					((Behaviour)k).on = b.on;
				go.components.Add(k);
				map[c] = k;
			}
			foreach (Transform child in st.children)
				Copy(child.gameObject, t, map);
			return go;
		}

		static void CopyFields(Component src, Object dst, Dictionary<Object, Object> map)
		{
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				if (!fields.TryGetValue(t, out FieldInfo[] fs))
					fields[t] = fs = Array.FindAll(t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), f => !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly);
				foreach (FieldInfo f in fs)
					f.SetValue(dst, Map(f.GetValue(src), f.GetValue(dst), map));
			}
		}

		static object Map(object value, object fresh, Dictionary<Object, Object> map)
		{
			if (value is Object o)
				return map.TryGetValue(o, out Object m) ? m : o;
			if (value is Array a && a.Rank == 1)
			{
				Array b = (Array)a.Clone();
				for (int i = 0; i < b.Length; i++)
					if (b.GetValue(i) is Object e && map.TryGetValue(e, out Object m))
						b.SetValue(m, i);
				return b;
			}
			if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object e in list)
					copy.Add(e is Object eo && map.TryGetValue(eo, out Object m) ? m : e);
				return copy;
			}
			if (value is null || value is string || value.GetType().IsValueType)
				return value;
			// A [Serializable] class of the game's or a plug-in's (not the runtime's) is copied field by field, as the engine serializes it.
			Type type = value.GetType();
			if (type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly)
			{
				object copy = Activator.CreateInstance(type, true);
				foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (!f.IsDefined(typeof(NonSerializedAttribute)))
						f.SetValue(copy, Map(f.GetValue(value), f.GetValue(copy), map));
				return copy;
			}
			return fresh ?? value;
		}
	}
}
