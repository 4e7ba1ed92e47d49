// Stand-in for GoKit's TweenConfig (prime31's tween library, not rebuilt): what a tween changes (transform
// properties, or any AbstractTweenProperty added), its ease, delay, iterations and handlers; each call returns
// the config, so calls chain.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum ShakeType { Position }

public enum LookAtType { None }

public class TweenConfig
{
	internal readonly List<AbstractTweenProperty> properties = new List<AbstractTweenProperty>();
	internal EaseType easeType = EaseType.Linear;
	internal float delay;
	internal int iterations = 1;
	internal LoopType loopType;
	internal bool isFrom;
	internal Action<AbstractTween> onStartHandler, onCompleteHandler;

	public TweenConfig addTweenProperty(AbstractTweenProperty property)
	{
		properties.Add(property);
		return this;
	}

	public TweenConfig position(Vector3 endValue, bool isRelative = false) =>
		addTweenProperty(new TransformTweenProperty(endValue, isRelative, t => t.position, (t, v) => t.position = v));

	public TweenConfig localPosition(Vector3 endValue, bool isRelative = false) =>
		addTweenProperty(new TransformTweenProperty(endValue, isRelative, t => t.localPosition, (t, v) => t.localPosition = v));

	public TweenConfig scale(Vector3 endValue, bool isRelative = false) =>
		addTweenProperty(new TransformTweenProperty(endValue, isRelative, t => t.localScale, (t, v) => t.localScale = v));

	public TweenConfig scale(float endValue, bool isRelative = false) => scale(new Vector3(endValue, endValue, endValue), isRelative);

	// Euler angles (local, or world ones) are tweened as numbers, so a turn of 360 degrees is a whole turn, as written.
	public TweenConfig localRotation(Vector3 endValue, bool useLocalSpace = true) => addTweenProperty(useLocalSpace
		? new TransformTweenProperty(endValue, false, t => t.localEulerAngles, (t, v) => t.localEulerAngles = v)
		: new TransformTweenProperty(endValue, false, t => t.eulerAngles, (t, v) => t.eulerAngles = v));

	public TweenConfig localEulerAngles(Vector3 endValue) => localRotation(endValue);

	/// <summary>
	/// shakeType is ignored, so the shake always moves the position; the stub's ShakeType has only
	/// Position, while GoKit's can also shake scale and rotation.
	/// </summary>
	public TweenConfig shake(Vector3 shakeMagnitude, ShakeType shakeType = ShakeType.Position, int frameMod = 1, bool useLocalProperties = false) =>
		addTweenProperty(new ShakeTweenProperty(shakeMagnitude, frameMod, useLocalProperties));

	/// <summary>
	/// lookAtType and lookTarget are ignored here, so the target is moved along the path but never
	/// turned; GoKit can orient it along the path or toward a transform.
	/// </summary>
	public TweenConfig positionPath(GoSpline path, bool isRelative = false, LookAtType lookAtType = LookAtType.None, Transform lookTarget = null) =>
		addTweenProperty(new PositionPathTweenProperty(path, isRelative));

	public TweenConfig setEaseType(EaseType easeType)
	{
		this.easeType = easeType;
		return this;
	}

	public TweenConfig setDelay(float seconds)
	{
		delay = seconds;
		return this;
	}

	// -1 repeats forever.
	public TweenConfig setIterations(int iterations, LoopType loopType = LoopType.RestartFromBeginning)
	{
		this.iterations = iterations;
		this.loopType = loopType;
		return this;
	}

	public TweenConfig onStart(Action<AbstractTween> handler)
	{
		onStartHandler = handler;
		return this;
	}

	public TweenConfig onComplete(Action<AbstractTween> handler)
	{
		onCompleteHandler = handler;
		return this;
	}
}
