// Stand-in for Unity's UnityEngine.GameObject (engine not rebuilt): components, active state, layer, tag,
// GetComponent(s)(InChildren), SendMessage, AddComponent (Awake/OnEnable when active, Unity's field defaults) and Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool asset;   // a loaded prefab or placeholder: a template that does not run
		internal bool keep;    // DontDestroyOnLoad
		public int layer;
		public string tag = "Untagged";
		public Transform transform { get; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			transform.go = this;
			components.Add(transform);
			UnityHost.objects.Add(this);
		}

		public GameObject gameObject => this;
		public bool activeSelf => activeSelfValue;
		public bool activeInHierarchy => activeSelfValue && (transform.parentValue == null || transform.parentValue.go.activeInHierarchy);
		internal bool Live => !destroyed && !transform.Root.go.asset;

		public void SetActive(bool value)
		{
			if (activeSelfValue == value) return;
			activeSelfValue = value;
			UnityHost.RefreshTree(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(required.m_Type0) == null) AddComponent(required.m_Type0);
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			UnityHost.ApplyDefaults(c, 0);
			if (c is MonoBehaviour mb)
			{
				UnityHost.behaviours.Add(mb);
				UnityHost.Refresh(mb);
			}
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components) if (c is T t) return t;
			return default;
		}
		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (Component c in components) if (c is T t) list.Add(t);
			return list.ToArray();
		}

		// Calls the method on every MonoBehaviour of this (active) object, through reflection on any access level.
		public void SendMessage(string methodName, SendMessageOptions options)
		{
			if (activeInHierarchy) UnityHost.SendMessage(this, methodName);
		}
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (activeInHierarchy) UnityHost.SendMessage(this, methodName, new[] { value });
		}

		public T GetComponentInChildren<T>()
		{
			T[] all = GetComponentsInChildren<T>();
			return all.Length > 0 ? all[0] : default;
		}

		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			Collect(this, includeInactive, list);
			return list.ToArray();
		}
		static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !go.activeInHierarchy) return;
			foreach (Component c in go.components) if (c is T t) list.Add(t);
			foreach (Transform child in go.transform.children) Collect(child.go, includeInactive, list);
		}

		/// <summary>
		/// This stub compares only the object's own name, unlike Unity's Find, which also takes a
		/// hierarchy path such as "Parent/Child".
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject go in UnityHost.objects)
				if (go.Live && go.activeInHierarchy && go.name == name) return go;
			return null;
		}
	}
}
