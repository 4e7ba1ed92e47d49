using UnityEngine;

/// <summary>
/// GoKit tween property: moves a transform by an amount, adding each tick's step to its position,
/// so several such tweens on one transform add up (a jump up and a drop at the same time).
/// </summary>
public class SolvaraGoKitMoveAddTransformTweenProperty : AbstractTweenProperty
{
	private Vector3 _delta;
	private Vector3 _moved;
	private Transform _target;

	public SolvaraGoKitMoveAddTransformTweenProperty(Vector3 delta)
	{
		_delta = delta;
	}

	public override bool validateTarget(object target)
	{
		return target is Transform;
	}

	public override void prepareForUse()
	{
		_target = (Transform)_ownerTween.target;
		_moved = Vector3.zero;
	}

	public override void tick(float totalElapsedTime)
	{
		Vector3 moved = _delta * _easeFunction(totalElapsedTime, 0, 1, _ownerTween.duration);
		_target.position += moved - _moved;
		_moved = moved;
	}
}
