// Stand-in for Unity's serialization (engine not rebuilt): the defaults Unity gives serialized fields of a new
// component, and Instantiate's copy of an object tree, whose references inside the tree point at the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static partial class UnityHost
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();
		static readonly Assembly engine = typeof(Object).Assembly;

		// The engine's own bookkeeping fields (in UnityEngine.Object, GameObject, Component, Behaviour, ...) are not
		// data. Fields of the game's types count when Unity would serialize them; the stand-ins' fields all count.
		internal static List<FieldInfo> DataFields(Type type)
		{
			if (fieldCache.TryGetValue(type, out var list)) return list;
			list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				if (t.Assembly == engine && t.Namespace == "UnityEngine" && typeof(Object).IsAssignableFrom(t) && !IsDataEngineType(t)) continue;
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsInitOnly || f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (t.Assembly != engine && (f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField))))) continue;
					list.Add(f);
				}
			}
			return fieldCache[type] = list;
		}

		// Unity's components whose fields are their data (colliders, rigidbodies, renderers...), not the object model.
		static bool IsDataEngineType(Type t) => t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour)
			&& t != typeof(MonoBehaviour) && t != typeof(Transform) && t != typeof(GameObject) && t != typeof(ScriptableObject);

		static bool IsSerializableClass(Type t) => t.IsClass && !t.IsAbstract && !t.IsGenericType && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
			&& t != typeof(string) && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly;

		static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
			? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

		// A string is "", an array empty, a List new, a [Serializable] class a new instance; object references stay null.
		internal static void ApplyDefaults(object target, int depth)
		{
			if (depth > 5) return;
			foreach (FieldInfo f in DataFields(target.GetType()))
			{
				if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(target) != null) continue;
				Type t = f.FieldType;
				if (t == typeof(string)) f.SetValue(target, "");
				else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(t));
				else if (IsSerializableClass(t))
				{
					object v = New(t);
					ApplyDefaults(v, depth + 1);
					f.SetValue(target, v);
				}
			}
		}

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.go;
			if (source == null)
			{
				Object copy = (Object)New(original.GetType());
				var self = new Dictionary<object, object>();
				foreach (FieldInfo f in DataFields(original.GetType())) f.SetValue(copy, CopyValue(f.GetValue(original), self, 0));
				copy.name = original.name + "(Clone)";
				return copy;
			}

			// The new tree, then the fields, so that references inside the tree can be re-pointed.
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root = CloneTree(source, null, map);
			root.name = source.name + "(Clone)";
			foreach (var pair in map)
				if (pair.Key is Component from && !(from is Transform))
					foreach (FieldInfo f in DataFields(from.GetType())) f.SetValue(pair.Value, CopyValue(f.GetValue(from), map, 0));
			if (position.HasValue) root.transform.position = position.Value;
			if (rotation.HasValue) root.transform.rotation = rotation.Value;
			foreach (var pair in map)
				if (pair.Value is MonoBehaviour mb) { behaviours.Add(mb); }
			RefreshTree(root);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject from, Transform parent, Dictionary<object, object> map)
		{
			var to = new GameObject(from.name) { layer = from.layer, tag = from.tag, activeSelfValue = from.activeSelfValue };
			map[from] = to;
			map[from.transform] = to.transform;
			to.transform.localPosition = from.transform.localPosition;
			to.transform.localRotation = from.transform.localRotation;
			to.transform.localScale = from.transform.localScale;
			if (parent != null) { to.transform.parentValue = parent; parent.children.Add(to.transform); }
			foreach (Component c in from.components)
			{
				if (c is Transform) continue;
				var copy = (Component)New(c.GetType());
				copy.go = to;
				if (c is Behaviour b) ((Behaviour)copy).enabledValue = b.enabledValue;
				to.components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in from.transform.children) CloneTree(child.go, to.transform, map);
			return to;
		}

		// Serializable data is copied by value (to Unity's depth of 7), references to objects in the tree re-pointed.
		static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			if (depth > 7) return v;
			switch (v)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out object c) ? c : o;
				case string _: return v;
				case Array a:
					var arr = (Array)a.Clone();
					for (int i = 0; i < arr.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
					return arr;
			}
			Type t = v.GetType();
			if (t.IsValueType) return v;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) list.Add(CopyValue(e, map, depth + 1));
				return list;
			}
			if (IsSerializableClass(t))
			{
				object copy = New(t);
				foreach (FieldInfo f in DataFields(t)) f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
				return copy;
			}
			return v;
		}
	}
}
