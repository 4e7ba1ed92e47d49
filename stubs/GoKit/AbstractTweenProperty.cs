// Stand-in for GoKit's AbstractTweenProperty and its transform properties (prime31's tween library, not
// rebuilt). A property is given its tween (init), reads its start value when the tween starts (prepareForUse)
// and sets the target's value for a time within one iteration (tick); _easeFunction(t, begin, change, duration)
// eases with the tween's ease type. The game's own properties (SolvaraGoKit*TweenProperty) derive from it.
using System;
using UnityEngine;

public abstract class AbstractTweenProperty
{
	protected bool _isRelative;
	protected Tween _ownerTween;
	protected Func<float, float, float, float, float> _easeFunction;

	protected AbstractTweenProperty(bool isRelative = false)
	{
		_isRelative = isRelative;
	}

	// A property whose target is not of the kind it changes is left out of the tween.
	public virtual bool validateTarget(object target) => true;

	public virtual void init(Tween owner)
	{
		_ownerTween = owner;
		_easeFunction = Ease.function(owner.easeType);
	}

	public abstract void prepareForUse();

	public abstract void tick(float totalElapsedTime);
}

// position, localPosition, scale, localRotation: a Vector3 of a Transform, to a value or by an amount.
class TransformTweenProperty : AbstractTweenProperty
{
	readonly Vector3 _endValue;
	readonly Func<Transform, Vector3> _get;
	readonly Action<Transform, Vector3> _set;
	Transform _target;
	Vector3 _startValue, _diffValue;

	public TransformTweenProperty(Vector3 endValue, bool isRelative, Func<Transform, Vector3> get, Action<Transform, Vector3> set) : base(isRelative)
	{
		_endValue = endValue;
		_get = get;
		_set = set;
	}

	public override bool validateTarget(object target) => target is Transform;

	// A "from" tween runs from the given value to the current one.
	public override void prepareForUse()
	{
		_target = (Transform)_ownerTween.target;
		Vector3 current = _get(_target);
		if (_ownerTween.isFrom)
		{
			_startValue = _isRelative ? current + _endValue : _endValue;
			_diffValue = current - _startValue;
		}
		else
		{
			_startValue = current;
			_diffValue = _isRelative ? _endValue : _endValue - current;
		}
	}

	public override void tick(float totalElapsedTime) =>
		_set(_target, _startValue + _diffValue * _easeFunction(totalElapsedTime, 0, 1, _ownerTween.duration));
}

// Moves the transform by a random offset every frameMod frames, the offset dying down as the eased time runs,
// and ends where it started.
class ShakeTweenProperty : AbstractTweenProperty
{
	readonly Vector3 _magnitude;
	readonly int _frameMod;
	readonly bool _useLocal;
	Transform _target;
	Vector3 _origin;
	int _frame;

	public ShakeTweenProperty(Vector3 magnitude, int frameMod, bool useLocal)
	{
		_magnitude = magnitude;
		_frameMod = Math.Max(frameMod, 1);
		_useLocal = useLocal;
	}

	public override bool validateTarget(object target) => target is Transform;

	public override void prepareForUse()
	{
		_target = (Transform)_ownerTween.target;
		_origin = _useLocal ? _target.localPosition : _target.position;
	}

	public override void tick(float totalElapsedTime)
	{
		float strength = 1 - _easeFunction(totalElapsedTime, 0, 1, _ownerTween.duration);
		if (strength > 0 && _frame++ % _frameMod != 0) return;
		Vector3 offset = new Vector3(UnityEngine.Random.Range(-1f, 1f) * _magnitude.x, UnityEngine.Random.Range(-1f, 1f) * _magnitude.y, UnityEngine.Random.Range(-1f, 1f) * _magnitude.z) * strength;
		if (_useLocal) _target.localPosition = _origin + offset;
		else _target.position = _origin + offset;
	}
}

// Moves the transform's position along a spline (offset by the start position when relative).
class PositionPathTweenProperty : AbstractTweenProperty
{
	readonly GoSpline _path;
	Transform _target;
	Vector3 _offset;

	public PositionPathTweenProperty(GoSpline path, bool isRelative) : base(isRelative)
	{
		_path = path;
	}

	public override bool validateTarget(object target) => target is Transform;

	public override void prepareForUse()
	{
		_target = (Transform)_ownerTween.target;
		_offset = _isRelative ? _target.position : Vector3.zero;
	}

	public override void tick(float totalElapsedTime) =>
		_target.position = _offset + _path.getPointOnPath(_easeFunction(totalElapsedTime, 0, 1, _ownerTween.duration));
}
