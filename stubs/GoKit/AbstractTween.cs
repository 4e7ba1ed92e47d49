// Stand-in for GoKit's AbstractTween and Tween (prime31's tween library, not rebuilt): a tween runs from its
// delay through its iterations (restarting or ping-ponging), ticks its properties with the eased time, and calls
// its start and complete handlers. Time is set with goTo, so chains and flows (AbstractTweenCollection, TweenChain,
// TweenFlow) drive their tweens from their own time.
using System;
using System.Collections.Generic;

public enum TweenState { Running, Paused, Complete, Destroyed }

public enum LoopType { RestartFromBeginning, PingPong }

public abstract class AbstractTween
{
	public TweenState state { get; protected set; }
	public float duration { get; protected set; }
	public bool autoRemoveOnComplete = true;
	internal float delay;
	internal int iterations = 1;
	internal LoopType loopType;
	internal UpdateType updateType = Go.defaultUpdateType;
	internal Action<AbstractTween> onStart, onComplete;
	float _elapsed;
	bool _started;

	// Time from play to the end of the last iteration (infinite when the iterations are).
	internal float totalDuration => iterations < 0 ? float.PositiveInfinity : delay + duration * iterations;

	public void setOnStartHandler(Action<AbstractTween> handler) => onStart = handler;
	public void setOnCompleteHandler(Action<AbstractTween> handler) => onComplete = handler;

	public void play()
	{
		state = TweenState.Running;
		Go.addTween(this);
	}

	public void pause() => state = TweenState.Paused;

	public void restart() => goToAndPlay(0);

	public void goToAndPlay(float time)
	{
		rewind();
		_elapsed = time;
		play();
		goTo(time);
	}

	public void destroy()
	{
		state = TweenState.Destroyed;
		Go.removeTween(this);
	}

	// Jumps to the end and completes (a tween that repeats forever has no end).
	public void complete()
	{
		if (float.IsInfinity(totalDuration)) return;
		_elapsed = totalDuration;
		goTo(_elapsed);
	}

	internal void update(float deltaTime)
	{
		_elapsed += deltaTime;
		goTo(_elapsed);
	}

	internal virtual void rewind() => _started = false;

	// Puts the tween at the given time since play.
	internal void goTo(float time)
	{
		if (time < delay || state == TweenState.Destroyed) return;
		if (!_started)
		{
			_started = true;
			start();
			onStart?.Invoke(this);
		}
		if (time >= totalDuration)
		{
			apply(loopType == LoopType.PingPong && iterations % 2 == 0 ? 0 : duration);
			if (state != TweenState.Complete)
			{
				state = TweenState.Complete;
				onComplete?.Invoke(this);
			}
			return;
		}
		state = TweenState.Running;
		float local = time - delay, t = duration > 0 ? local % duration : 0;
		if (loopType == LoopType.PingPong && duration > 0 && (int)(local / duration) % 2 == 1) t = duration - t;
		apply(t);
	}

	internal virtual void start() { }

	// Applies a time within one iteration.
	internal abstract void apply(float time);
}

public class Tween : AbstractTween
{
	public object target { get; }
	public bool isFrom { get; }
	public EaseType easeType { get; }
	readonly AbstractTweenProperty[] _properties;
	bool _prepared;

	public Tween(object target, float duration, TweenConfig config)
	{
		this.target = target;
		this.duration = duration;
		isFrom = config.isFrom;
		easeType = config.easeType;
		delay = config.delay;
		iterations = config.iterations;
		loopType = config.loopType;
		onStart = config.onStartHandler;
		onComplete = config.onCompleteHandler;
		_properties = config.properties.FindAll(p => p.validateTarget(target)).ToArray();
		foreach (AbstractTweenProperty p in _properties) p.init(this);
	}

	// The properties read their start values when the tween first starts.
	internal override void start()
	{
		if (_prepared) return;
		_prepared = true;
		foreach (AbstractTweenProperty p in _properties) p.prepareForUse();
	}

	internal override void apply(float time)
	{
		foreach (AbstractTweenProperty p in _properties) p.tick(time);
	}
}

public abstract class AbstractTweenCollection : AbstractTween
{
	readonly List<(float start, AbstractTween tween)> _items = new List<(float, AbstractTween)>();

	protected AbstractTweenCollection()
	{
		state = TweenState.Paused;
	}

	// A tween in a collection is driven by it, no longer by Go.
	protected void add(float start, AbstractTween tween)
	{
		Go.removeTween(tween);
		int i = _items.Count;
		while (i > 0 && _items[i - 1].start > start) i--;
		_items.Insert(i, (start, tween));
		duration = Math.Max(duration, start + tween.totalDuration);
	}

	internal override void rewind()
	{
		base.rewind();
		foreach (var item in _items) item.tween.rewind();
	}

	// At the end every tween is put at its end.
	internal override void apply(float time)
	{
		foreach (var item in _items.ToArray())
			if (time >= item.start) item.tween.goTo(time >= duration ? float.MaxValue : time - item.start);
	}

	internal void collectTweensWithTarget(object target, List<Tween> list)
	{
		foreach (var item in _items)
		{
			if (item.tween is Tween t && t.target == target) list.Add(t);
			else if (item.tween is AbstractTweenCollection c) c.collectTweensWithTarget(target, list);
		}
	}
}

// Runs its tweens one after another.
public class TweenChain : AbstractTweenCollection
{
	public TweenChain append(AbstractTween tween)
	{
		add(duration, tween);
		return this;
	}
}

// Runs its tweens each from its own start time.
public class TweenFlow : AbstractTweenCollection
{
	public TweenFlow insert(float startTime, AbstractTween tween)
	{
		add(startTime, tween);
		return this;
	}
}
