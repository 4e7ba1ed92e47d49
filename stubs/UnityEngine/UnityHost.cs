// Stand-in for Unity's player loop (engine not rebuilt): the host (example/ or a test) calls Step() once a
// frame. A frame runs Start, FixedUpdate (with physics), Update, coroutines, LateUpdate, end-of-frame
// coroutines, then the destroys and a level load that were asked for. Messages are called by name through
// reflection on any access level, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static partial class UnityHost
	{
		internal enum Phase { Fixed, Update, EndOfFrame }

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Object> pendingDestroys = new List<Object>();
		internal static int fixedSteps;

		static readonly Dictionary<string, (int index, Action build)> scenes = new Dictionary<string, (int, Action)>();
		static readonly Dictionary<string, Action<GameObject>> prefabs = new Dictionary<string, Action<GameObject>>();
		static string pendingLevel;
		static bool buildingScene;
		static readonly List<(string level, AsyncOperation op)> pendingAsync = new List<(string, AsyncOperation)>();

		public static float FrameDeltaTime = 0.02f;

		static string projectRoot;
		public static string ProjectRoot
		{
			get
			{
				if (projectRoot != null) return projectRoot;
				foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
					for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
						if (File.Exists(Path.Combine(d.FullName, "Game.csproj"))) return projectRoot = d.FullName;
				return projectRoot = Directory.GetCurrentDirectory();
			}
			set => projectRoot = value;
		}

		static string persistentDataPath;
		public static string PersistentDataPath
		{
			get => persistentDataPath ??= Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")
				?? Path.Combine(Path.GetTempPath(), "unity-persistent-data");
			set { persistentDataPath = value; PlayerPrefs.loaded = null; }
		}

		public static void RegisterScene(string name, int index, Action build) => scenes[name] = (index, build);

		// The host's part of a prefab file (what the placeholder cannot derive from field types): called on the
		// placeholder prefab of this name when it is made.
		public static void RegisterPrefab(string name, Action<GameObject> complete) => prefabs[name] = complete;

		public static void SetMouse(Vector3 pos, bool down)
		{
			Input.mousePositionValue = pos;
			Input.held = down;
		}

		public static void Step()
		{
			LoadPendingLevel();
			Time.frameCount++;
			Time.unscaledDeltaTime = FrameDeltaTime;
			Time.realtimeSinceStartup += FrameDeltaTime;
			Time.clock += (double)FrameDeltaTime * Time.timeScale;
			Input.BeginFrame();
			WWW.WaitForRequests();

			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.isOn && !mb.started && !mb.destroyed) { mb.started = true; Call(mb, "Start"); }

			Time.deltaTime = Time.fixedDeltaTime;
			// Fixed steps catch up with the clock without any cap, unlike Unity, which limits how
			// much time one frame's fixed steps may cover by Time.maximumDeltaTime.
			while (Time.fixedDeltaTime > 0 && Time.fixedClock + Time.fixedDeltaTime <= Time.clock + 1E-06)
			{
				Time.fixedClock += Time.fixedDeltaTime;
				fixedSteps++;
				Each("FixedUpdate");
				Resume(Phase.Fixed);
				Physics.Step();
			}
			Time.deltaTime = FrameDeltaTime * Time.timeScale;

			Each("Update");
			Resume(Phase.Update);
			Each("LateUpdate");
			Resume(Phase.EndOfFrame);

			for (int i = 0; i < pendingDestroys.Count; i++) DestroyNow(pendingDestroys[i]);
			pendingDestroys.Clear();
			LoadPendingLevel();
		}

		public static void Run(int frames)
		{
			for (int i = 0; i < frames; i++) Step();
		}

		public static bool RunUntil(Func<bool> done, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (done()) return true;
				Step();
			}
			return done();
		}

		// Destroys every object (DontDestroyOnLoad ones too) and puts time, input, scenes and loaded assets back.
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray())
				if (go.transform.parentValue == null) DestroyNow(go);
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			pendingDestroys.Clear();
			pendingAsync.Clear();
			pendingLevel = null;
			fixedSteps = 0;
			Application.loadedLevel = 0;
			Application.loadedLevelName = "";
			Time.Reset();
			Input.Reset();
			TouchScreenKeyboard.opened = null;
			Physics.contacts.Clear();
			placeholders.Clear();
			PlayerPrefs.loaded = null;
			// A fixed seed, so every run after Reset draws the same numbers; Unity seeds its
			// generator differently at each start.
			Random.rng = new System.Random(12345);
		}

		public static void SendMessageToAll(string method, params object[] args)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (!mb.destroyed && mb.go.Live && mb.go.activeInHierarchy) Call(mb, method, args);
		}

		static void Each(string method)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.isOn && mb.started && !mb.destroyed) Call(mb, method);
		}

		static void Resume(Phase phase)
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (!c.done && c.Ready(phase)) c.Advance();
			coroutines.RemoveAll(c => c.done);
		}

		internal static bool IsDone(object o) => o switch
		{
			Coroutine c => c.done,
			WWW w => w.isDone,
			AsyncOperation a => a.isDone,
			_ => true
		};

		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

		static MethodInfo FindMethod(Type type, string name, int argc)
		{
			if (methods.TryGetValue((type, name, argc), out MethodInfo found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length == argc && !m.IsGenericMethodDefinition) { found = m; break; }
				if (found != null) break;
			}
			return methods[(type, name, argc)] = found;
		}

		// Calls a message on one MonoBehaviour (a method without parameters takes a message with one value, as in
		// Unity); an IEnumerator result runs as its coroutine.
		internal static void Call(MonoBehaviour mb, string method, params object[] args)
		{
			MethodInfo m = FindMethod(mb.GetType(), method, args.Length);
			if (m == null && args.Length == 1 && (m = FindMethod(mb.GetType(), method, 0)) != null) args = new object[0];
			if (m == null) return;
			try
			{
				// Any message whose method returns an IEnumerator starts a coroutine here, while
				// Unity does this only for messages that may be coroutines, such as Start, and not
				// for Update or LateUpdate.
				if (m.Invoke(mb, args) is IEnumerator routine) mb.StartCoroutine(routine);
			}
			catch (Exception e) { LogException(e); }
		}

		internal static void SendMessage(GameObject go, string method, params object[] args)
		{
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb && !mb.destroyed) Call(mb, method, args);
		}

		internal static void LogException(Exception e)
		{
			while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			Debug.LogError(e.ToString());
		}

		// Awake on the first activation, OnEnable/OnDisable when "enabled and active" changes;
		// a deactivated object's coroutines stop.
		internal static void Refresh(MonoBehaviour mb)
		{
			if (buildingScene || mb.destroyed || mb.go == null) return;
			bool active = mb.go.Live && mb.go.activeInHierarchy;
			if (active && !mb.awoken)
			{
				mb.awoken = true;
				Call(mb, "Awake");
				active = mb.go.Live && mb.go.activeInHierarchy;
			}
			bool on = active && mb.enabled && !mb.destroyed;
			if (on != mb.isOn)
			{
				mb.isOn = on;
				Call(mb, on ? "OnEnable" : "OnDisable");
			}
			if (!active) mb.StopAllCoroutines();
		}

		internal static void RefreshTree(GameObject go)
		{
			foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true)) Refresh(mb);
		}

		internal static void DestroyNow(Object o)
		{
			if (o is null || o.destroyed) return;
			if (o is GameObject go)
			{
				MonoBehaviour[] mbs = go.GetComponentsInChildren<MonoBehaviour>(true);
				foreach (MonoBehaviour mb in mbs)
					if (mb.isOn) { mb.isOn = false; Call(mb, "OnDisable"); }
				foreach (MonoBehaviour mb in mbs)
					if (mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
				foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
				{
					t.go.destroyed = true;
					objects.Remove(t.go);
					foreach (Component c in t.go.components) c.destroyed = true;
				}
				foreach (MonoBehaviour mb in mbs) { mb.StopAllCoroutines(); behaviours.Remove(mb); }
				go.transform.parentValue?.children.Remove(go.transform);
				go.transform.parentValue = null;
			}
			else if (o is Transform) return;
			else if (o is Component c)
			{
				if (c is MonoBehaviour mb)
				{
					if (mb.isOn) { mb.isOn = false; Call(mb, "OnDisable"); }
					if (mb.awoken) Call(mb, "OnDestroy");
					mb.StopAllCoroutines();
					behaviours.Remove(mb);
				}
				c.go?.components.Remove(c);
				c.destroyed = true;
			}
			else o.destroyed = true;
		}

		internal static void RequestLevel(string name) => pendingLevel = name;

		internal static string LevelName(int index)
		{
			foreach (var s in scenes) if (s.Value.index == index) return s.Key;
			return null;
		}

		internal static AsyncOperation RequestLevelAsync(string name)
		{
			var op = new AsyncOperation();
			pendingAsync.Add((name, op));
			return op;
		}

		static void LoadPendingLevel()
		{
			foreach (var p in pendingAsync.ToArray())
			{
				// An async load allowed to activate finishes at the next call here, at the end of
				// the frame that asked for it or at the start of the next Step, whereas Unity
				// spreads the loading over later frames; one held back reports 0.9, as in Unity.
				p.op.progress = p.op.allowSceneActivation ? 1f : 0.9f;
				if (!p.op.allowSceneActivation) continue;
				pendingAsync.Remove(p);
				LoadLevelNow(p.level);
				p.op.isDone = true;
			}
			if (pendingLevel == null) return;
			string name = pendingLevel;
			pendingLevel = null;
			LoadLevelNow(name);
		}

		static void LoadLevelNow(string name)
		{
			foreach (string registered in scenes.Keys) // Unity matches a scene name without regard to case
				if (string.Equals(registered, name, StringComparison.OrdinalIgnoreCase)) name = registered;
			foreach (GameObject go in objects.ToArray())
				if (go.transform.parentValue == null && !go.keep && !go.asset) DestroyNow(go);
			Application.loadedLevelName = name;
			Time.levelLoadTime = Time.time;
			if (scenes.TryGetValue(name, out var scene))
			{
				Application.loadedLevel = scene.index;
				buildingScene = true; // a scene's objects all exist before the first of them wakes, as in Unity
				try { scene.build?.Invoke(); } finally { buildingScene = false; }
				foreach (GameObject go in objects.ToArray())
					if (go.transform.parentValue == null && !go.asset) RefreshTree(go);
			}
			else Debug.LogError("Level '" + name + "' couldn't be loaded: no scene of that name is registered with UnityHost.");
		}
	}
}
