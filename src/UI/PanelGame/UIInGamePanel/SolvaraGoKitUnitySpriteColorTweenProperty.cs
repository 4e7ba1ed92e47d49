/*
 * Captures the renderer's colour when the tween first starts, then lerps it towards the given
 * colour on each tick. In a from-tween the given colour is the start and the captured one is the
 * end, so the renderer returns to its own colour.
 */
using UnityEngine;

/// <summary>
/// GoKit tween property: the color of a Unity SpriteRenderer.
/// </summary>
public class SolvaraGoKitUnitySpriteColorTweenProperty : AbstractTweenProperty
{
	private Color _endValue;
	private Color _fromValue;
	private Color _toValue;
	private SpriteRenderer _target;

	public SolvaraGoKitUnitySpriteColorTweenProperty(Color endValue)
	{
		_endValue = endValue;
	}

	public override bool validateTarget(object target)
	{
		return target is SpriteRenderer;
	}

	public override void prepareForUse()
	{
		_target = (SpriteRenderer)_ownerTween.target;
		_fromValue = _ownerTween.isFrom ? _endValue : _target.color;
		_toValue = _ownerTween.isFrom ? _target.color : _endValue;
	}

	public override void tick(float totalElapsedTime)
	{
		// Color.Lerp clamps t, so an overshooting ease stops at the end colours.
		_target.color = Color.Lerp(_fromValue, _toValue, _easeFunction(totalElapsedTime, 0, 1, _ownerTween.duration));
	}
}
