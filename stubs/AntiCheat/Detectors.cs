// Stand-in for Anti-Cheat Toolkit's detectors (CodeStage.AntiCheat.Detectors, plug-in not rebuilt): StartDetection
// puts the detector on an object of its own; nothing is ever detected on this machine, so the callback given is
// never called and StopDetection has nothing to stop. A detector with keepAlive set survives scene loads.
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.Detectors
{
	public abstract class ActDetectorBase<T> : MonoBehaviour where T : ActDetectorBase<T>
	{
		public static T Instance { get; private set; }
		public bool keepAlive;

		public static void StartDetection(Action callback)
		{
			if (Instance == null) Instance = new GameObject(typeof(T).Name).AddComponent<T>();
		}

		public static void StopDetection() { }

		void Start()
		{
			if (keepAlive) DontDestroyOnLoad(gameObject);
		}
	}

	public class InjectionDetector : ActDetectorBase<InjectionDetector> { }

	public class SpeedHackDetector : ActDetectorBase<SpeedHackDetector> { }
}
