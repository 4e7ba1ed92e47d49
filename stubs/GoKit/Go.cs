// Stand-in for GoKit's Go (prime31's tween library, not rebuilt): the running set of tweens, updated each frame
// by a hidden MonoBehaviour that is created on demand and kept across scene loads; Go.to/Go.from start a tween.
using System.Collections.Generic;
using UnityEngine;

public enum UpdateType { Update, TimeScaleIndependentUpdate }

public class Go : MonoBehaviour
{
	static Go _instance;
	static readonly List<AbstractTween> _tweens = new List<AbstractTween>();

	public static UpdateType defaultUpdateType = UpdateType.Update;

	// The updater if it exists; it is not created by asking.
	public static Go reference => _instance;

	static Go instance
	{
		get
		{
			if (_instance == null)
			{
				_tweens.Clear();
				var go = new GameObject("GoKit");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<Go>();
			}
			return _instance;
		}
	}

	public static Tween to(object target, float duration, TweenConfig config)
	{
		var tween = new Tween(target, duration, config);
		addTween(tween);
		return tween;
	}

	public static Tween from(object target, float duration, TweenConfig config)
	{
		config.isFrom = true;
		return to(target, duration, config);
	}

	internal static void addTween(AbstractTween tween)
	{
		if (instance && !_tweens.Contains(tween)) _tweens.Add(tween);
	}

	internal static void removeTween(AbstractTween tween) => _tweens.Remove(tween);

	public static List<Tween> tweensWithTarget(object target, bool traverseCollections = false)
	{
		var list = new List<Tween>();
		foreach (AbstractTween t in _tweens)
		{
			if (t is Tween tween && tween.target == target) list.Add(tween);
			else if (traverseCollections && t is AbstractTweenCollection c) c.collectTweensWithTarget(target, list);
		}
		return list;
	}

	public static void killAllTweensWithTarget(object target)
	{
		foreach (Tween t in tweensWithTarget(target, true)) t.destroy();
	}

	void Update()
	{
		foreach (AbstractTween t in _tweens.ToArray())
		{
			if (t.state == TweenState.Running)
				t.update(t.updateType == UpdateType.TimeScaleIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
			if (t.state == TweenState.Destroyed || (t.state == TweenState.Complete && t.autoRemoveOnComplete)) _tweens.Remove(t);
		}
	}

	void OnDestroy()
	{
		if (_instance == this) _tweens.Clear();
	}
}
