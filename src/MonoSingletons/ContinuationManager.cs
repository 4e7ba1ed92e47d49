using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs an action after a delay, or once a condition becomes true; checked every frame on a hidden object kept across scene loads.
/// </summary>
public class ContinuationManager : MonoBehaviour
{
	private static ContinuationManager _instance;

	private List<Func<bool>> _conditions = new List<Func<bool>>();
	private List<Action> _continuations = new List<Action>();

	public static void Add(float delay, Action continuation)
	{
		float time = Time.time + delay;
		Add(() => Time.time >= time, continuation);
	}

	public static void Add(Func<bool> condition, Action continuation)
	{
		if (_instance == null)
		{
			GameObject go = new GameObject("ContinuationManager");
			DontDestroyOnLoad(go);
			_instance = go.AddComponent<ContinuationManager>();
		}
		_instance._conditions.Add(condition);
		_instance._continuations.Add(continuation);
	}

	void Update()
	{
		for (int i = 0; i < _conditions.Count; i++)
		{
			if (_conditions[i]())
			{
				Action continuation = _continuations[i];
				_conditions.RemoveAt(i);
				_continuations.RemoveAt(i);
				i--;
				continuation();
			}
		}
	}
}
