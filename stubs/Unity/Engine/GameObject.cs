// Stand-in for Unity's UnityEngine.GameObject (not the real engine).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true, asset, keep;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
			PlayerLoop.Register(this);
		}

		public Transform transform { get; }
		public GameObject gameObject { get { return this; } }
		public string tag { get; set; } = "Untagged";
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy); } }
		internal bool IsAsset { get { return asset || (!(transform.parent is null) && transform.parent.gameObject.IsAsset); } }
		// Gets messages: in the scene, active, not destroyed.
		internal bool Live { get { return !destroyed && activeInHierarchy && !IsAsset; } }

		public void SetActive(bool value)
		{
			if (active == value)
				return;
			active = value;
			PlayerLoop.SyncTree(this);
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
				if (c is T t)
					return t;
			return default;
		}

		public T GetComponentInChildren<T>()
		{
			T[] all = GetComponentsInChildren<T>();
			return all.Length > 0 ? all[0] : default;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> found = new List<T>();
			Collect(found, includeInactive);
			return found.ToArray();
		}

		void Collect<T>(List<T> found, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			foreach (Component c in components)
				if (c is T t)
					found.Add(t);
			foreach (Transform child in transform.children)
				child.gameObject.Collect(found, includeInactive);
		}

		public T AddComponent<T>() where T : Component { return (T)Add(typeof(T)); }

		internal Component Add(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (!components.Exists(r.required.IsInstanceOfType))
					Add(r.required);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			PlayerLoop.Sync(c);
			return c;
		}

		/// <summary>
		/// A name that no script here defines is skipped silently, while Unity's SendMessage by
		/// default logs an error when the object has no receiver for it.
		/// </summary>
		public void SendMessage(string methodName, object value = null)
		{
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour mb && !mb.destroyed)
					PlayerLoop.Call(mb, methodName, value);
		}
	}
}
