// Stand-in for Unity's UnityEngine.Object (engine not rebuilt): a name, Unity's "a destroyed object equals
// null" comparison, Instantiate (clones the object tree, see UnityHost.Clone), Destroy (at the end of the
// frame), DontDestroyOnLoad and FindObjectOfType(s) over the live objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		string _name = "";
		internal bool destroyed;

		public string name
		{
			get => this is Component c && c.go != null ? c.go.name : _name;
			set { if (this is Component c && c.go != null) c.go.name = value; else _name = value; }
		}

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
		public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);
		public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
		public override int GetHashCode() => base.GetHashCode();
		/// <summary>
		/// This uses the type's short name, where Unity writes the full name, as in "Cube
		/// (UnityEngine.GameObject)".
		/// </summary>
		public override string ToString() => name + " (" + GetType().Name + ")";

		public static Object Instantiate(Object original) => UnityHost.Clone(original, null, null);
		public static T Instantiate<T>(T original) where T : Object => (T)UnityHost.Clone(original, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)UnityHost.Clone(original, position, rotation);

		public static void Destroy(Object obj)
		{
			if (!IsNull(obj)) UnityHost.pendingDestroys.Add(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.go;
			if (go != null) go.transform.Root.gameObject.keep = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in FindObjectsOfType(type)) return o;
			return null;
		}
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var list = new List<T>();
			foreach (Object o in FindObjectsOfType(typeof(T))) list.Add((T)o);
			return list.ToArray();
		}
		internal static Object[] FindObjectsOfType(Type type)
		{
			var list = new List<Object>();
			foreach (GameObject go in UnityHost.objects.ToArray())
			{
				if (!go.Live || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) list.Add(go);
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c) && !c.destroyed) list.Add(c);
			}
			return list.ToArray();
		}
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			// Only the constructor runs and the serialized fields get their defaults; Unity also
			// calls the new instance's Awake and OnEnable.
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			UnityHost.ApplyDefaults(so, 0);
			return so;
		}
	}
}
