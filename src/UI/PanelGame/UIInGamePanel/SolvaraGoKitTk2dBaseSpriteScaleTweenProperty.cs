/*
 * Tweens the sprite's Vector3 scale. prepareForUse fixes a start and a difference from the current
 * scale, and each tick sets the start plus the difference times the eased fraction, component by
 * component.
 */
using UnityEngine;

/// <summary>
/// GoKit tween property: the scale of a tk2d sprite, to a value or by an amount (isRelative).
/// </summary>
public class SolvaraGoKitTk2dBaseSpriteScaleTweenProperty : AbstractTweenProperty
{
	private Vector3 _endValue;
	private Vector3 _startValue;
	private Vector3 _diffValue;
	private tk2dBaseSprite _target;

	public SolvaraGoKitTk2dBaseSpriteScaleTweenProperty(Vector3 endValue, bool isRelative = false) : base(isRelative)
	{
		_endValue = endValue;
	}

	public override bool validateTarget(object target)
	{
		return target is tk2dBaseSprite;
	}

	public override void prepareForUse()
	{
		_target = (tk2dBaseSprite)_ownerTween.target;
		Vector3 current = _target.scale;
		if (_ownerTween.isFrom)
		{
			_startValue = _isRelative ? current + _endValue : _endValue;
			_diffValue = current - _startValue;
		}
		else
		{
			_startValue = current;
			// With a scale of (1,1,1) and an end of (0.5,0.5,1), an absolute tween changes by
			// (-0.5,-0.5,0). A relative one grows to (1.5,1.5,2).
			_diffValue = _isRelative ? _endValue : _endValue - current;
		}
	}

	public override void tick(float totalElapsedTime)
	{
		_target.scale = _startValue + _diffValue * _easeFunction(totalElapsedTime, 0, 1, _ownerTween.duration);
	}
}
