// Stand-in for Unity's UnityEngine.Resources and AssetBundle (engine not rebuilt). There are no built assets:
// a text asset is read from a Resources/ folder under src/, anything else loads as a blank placeholder
// (UnityHost.LoadPlaceholder), the same object each time it is asked for. A ScriptableObject asset made in the
// editor ships as Resources/<path>.asset: JSON naming its script ("m_Script") beside its serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Resources
	{
		public static Object Load(string path) => UnityHost.LoadPlaceholder(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => UnityHost.LoadPlaceholder(path, typeof(T)) as T;
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true, progress = 1f };
	}

	public class AssetBundle : Object
	{
		public Object Load(string name, Type type) => UnityHost.LoadPlaceholder(name, type);
		public AssetBundleRequest LoadAsync(string name, Type type) => new AssetBundleRequest { asset = Load(name, type), isDone = true, progress = 1f };
		public void Unload(bool unloadAllLoadedObjects) { }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
		public int priority { get; set; }
	}

	public static class Caching
	{
		public static bool CleanCache() => true;
	}

	public static partial class UnityHost
	{
		static readonly Dictionary<(string, Type), Object> placeholders = new Dictionary<(string, Type), Object>();
		static readonly Dictionary<string, Type> assetTypes = new Dictionary<string, Type>();
		static List<string> resourceFolders;

		// What Resources.Load, AssetBundle.Load (and the plug-in stand-ins) give for an asset path:
		// - a TextAsset (or an untyped load of an existing file): the file Resources/<path>.txt|json|bytes|csv under src/;
		// - a name that is a MonoBehaviour type (panels/ShopPanel), or a Component type asked for: a prefab (an asset
		//   GameObject that does not run) carrying that component, its serialized Component/GameObject fields pointing
		//   at blank child objects of the field's type, its component arrays/Lists holding 5 blank elements and its
		//   asset fields (an AudioClip, a Sprite...) blank assets;
		// - a name that is a ScriptableObject type (SS/VenomSS), or a ScriptableObject type asked for: a new instance;
		// - a GameObject asked for (or an untyped load): a blank prefab with the asked name;
		// - any other asset type (Sprite, Texture2D, AudioClip, Material...): a blank object with the asked name.
		public static Object LoadPlaceholder(string path, Type type)
		{
			type ??= typeof(Object);
			if (placeholders.TryGetValue((path, type), out Object cached) && !cached.destroyed) return cached;
			string name = path.Substring(path.LastIndexOf('/') + 1);
			Type named = AssetType(name);
			Object result = type == typeof(TextAsset) ? null : ReadScriptableAsset(path, type);
			if (result == null && (type == typeof(TextAsset) || (type == typeof(Object) && named == null)))
				result = ReadTextAsset(path, name);
			if (result == null && type != typeof(TextAsset))
			{
				if (named != null && typeof(ScriptableObject).IsAssignableFrom(named) && type.IsAssignableFrom(named))
					result = Prefabs(ScriptableObject.CreateInstance(named));
				else if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
					result = Prefabs(ScriptableObject.CreateInstance(type));
				else if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
				{
					var go = new GameObject(name) { asset = true };
					if (named != null && typeof(Component).IsAssignableFrom(named)) Fill(go.AddComponent(named), 0);
					if (prefabs.TryGetValue(name, out Action<GameObject> complete)) complete(go);
					if (typeof(Component).IsAssignableFrom(type))
					{
						if (go.GetComponent(type) == null && !type.IsAbstract) Fill(go.AddComponent(type), 0);
						result = go.GetComponent(type);
					}
					else result = go;
				}
				else if (!type.IsAbstract) result = (Object)New(type);
				if (result != null) result.name = name;
			}
			if (result != null) placeholders[(path, type)] = result;
			return result;
		}

		static Type AssetType(string name)
		{
			if (assetTypes.TryGetValue(name, out Type found)) return found;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (a.IsDynamic) continue;
				Type[] types;
				try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type t in types)
					if (t != null && t.Name == name && !t.IsAbstract && !t.IsGenericType
						&& (typeof(MonoBehaviour).IsAssignableFrom(t) || typeof(ScriptableObject).IsAssignableFrom(t)))
						found = t;
			}
			return assetTypes[name] = found;
		}

		// Resources/<path>.asset: a new instance of the "m_Script" type, its fields read from the JSON as Unity's do,
		// its prefab references left out of the JSON the placeholder prefabs.
		static Object ReadScriptableAsset(string path, Type type)
		{
			string file = ResourceFile(path, ".asset");
			if (file == null) return null;
			using var doc = System.Text.Json.JsonDocument.Parse(File.ReadAllText(file));
			Type t = AssetType(doc.RootElement.GetProperty("m_Script").GetString());
			if (t == null || !type.IsAssignableFrom(t)) return null;
			var asset = ScriptableObject.CreateInstance(t);
			var options = new System.Text.Json.JsonSerializerOptions { IncludeFields = true };
			options.Converters.Add(new System.Text.Json.Serialization.JsonStringEnumConverter());
			foreach (var p in doc.RootElement.EnumerateObject())
			{
				FieldInfo f = t.GetField(p.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
				if (f != null) f.SetValue(asset, System.Text.Json.JsonSerializer.Deserialize(p.Value, f.FieldType, options));
			}
			asset.name = Path.GetFileName(path);
			return Prefabs(asset);
		}

		// A placeholder asset's prefab references (a skill's projectile...): the placeholder prefab of the field's type.
		static Object Prefabs(Object asset)
		{
			foreach (FieldInfo f in DataFields(asset.GetType()))
				if (f.GetValue(asset) == null && Blankable(f.FieldType))
					f.SetValue(asset, LoadPlaceholder(f.FieldType == typeof(GameObject) ? f.Name : f.FieldType.Name, f.FieldType));
			return asset;
		}

		static TextAsset ReadTextAsset(string path, string name)
		{
			string file = ResourceFile(path, ".txt", ".json", ".bytes", ".csv");
			return file == null ? null : new TextAsset { bytes = File.ReadAllBytes(file), name = name };
		}

		static string ResourceFile(string path, params string[] extensions)
		{
			if (resourceFolders == null)
			{
				resourceFolders = new List<string>();
				string src = Path.Combine(ProjectRoot, "src");
				if (Directory.Exists(src))
					resourceFolders.AddRange(Directory.GetDirectories(src, "Resources", SearchOption.AllDirectories));
			}
			foreach (string folder in resourceFolders)
				foreach (string ext in extensions)
				{
					string file = Path.Combine(folder, path + ext);
					if (File.Exists(file)) return file;
				}
			return null;
		}

		// Blank children for a placeholder prefab's serialized component references (and, two levels down, theirs); a
		// reference to a type with a prefab hook (a panel prefab) is that prefab, as the hook completes it.
		static void Fill(Component c, int depth)
		{
			foreach (FieldInfo f in DataFields(c.GetType()))
			{
				Type t = f.FieldType;
				if (t.IsArray && BlankAsset(t.GetElementType()) && !(f.GetValue(c) is Array { Length: > 0 }))
				{
					Array arr = Array.CreateInstance(t.GetElementType(), 5);
					for (int i = 0; i < 5; i++) arr.SetValue(LoadPlaceholder(f.Name + i, t.GetElementType()), i);
					f.SetValue(c, arr);
				}
				else if (t.IsArray && Blankable(t.GetElementType()))
				{
					if (f.GetValue(c) is Array a && a.Length > 0) continue;
					Array arr = Array.CreateInstance(t.GetElementType(), 5);
					for (int i = 0; i < 5; i++) arr.SetValue(Blank(c, f.Name + i, t.GetElementType(), depth), i);
					f.SetValue(c, arr);
				}
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Blankable(t.GetGenericArguments()[0]))
				{
					var list = (IList)f.GetValue(c) ?? (IList)Activator.CreateInstance(t);
					if (list.Count > 0) continue;
					for (int i = 0; i < 5; i++) list.Add(Blank(c, f.Name + i, t.GetGenericArguments()[0], depth));
					f.SetValue(c, list);
				}
				else if (Blankable(t) && f.GetValue(c) == null) f.SetValue(c, prefabs.ContainsKey(t.Name) ? LoadPlaceholder(t.Name, t) : Blank(c, f.Name, t, depth));
				else if (BlankAsset(t) && f.GetValue(c) == null) f.SetValue(c, LoadPlaceholder(f.Name, t));
			}
		}

		// Art a prefab holds (sounds, sprites...), alone or in arrays: blank assets.
		static bool BlankAsset(Type t) => typeof(Object).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t)
			&& t != typeof(GameObject) && t != typeof(Object) && !t.IsAbstract && !typeof(ScriptableObject).IsAssignableFrom(t);

		static bool Blankable(Type t) => t == typeof(GameObject) || t == typeof(Transform)
			|| (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(Component) && t != typeof(MonoBehaviour) && t != typeof(Behaviour));

		static Object Blank(Component owner, string name, Type t, int depth)
		{
			var child = new GameObject(name);
			child.transform.SetParent(owner.transform, false);
			if (t == typeof(GameObject)) return child;
			if (t == typeof(Transform)) return child.transform;
			Component c = child.AddComponent(t);
			if (depth < 2) Fill(c, depth + 1);
			return c;
		}
	}
}
