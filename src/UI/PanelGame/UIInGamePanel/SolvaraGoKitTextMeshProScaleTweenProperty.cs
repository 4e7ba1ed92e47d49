/*
 * prepareForUse computes a start size and a difference once. Each tick then sets the font size to
 * the start plus the difference times the eased fraction.
 */
using TMPro;

/// <summary>
/// GoKit tween property: the font size of a TextMeshPro, to a value or by an amount (isRelative).
/// </summary>
public class SolvaraGoKitTextMeshProScaleTweenProperty : AbstractTweenProperty
{
	private float _endValue;
	private float _startValue;
	private float _diffValue;
	private TextMeshPro _target;

	public SolvaraGoKitTextMeshProScaleTweenProperty(float endValue, bool isRelative = false) : base(isRelative)
	{
		_endValue = endValue;
	}

	public override bool validateTarget(object target)
	{
		return target is TextMeshPro;
	}

	public override void prepareForUse()
	{
		_target = (TextMeshPro)_ownerTween.target;
		float current = _target.fontSize;
		// With a current size of 36 and an end of 12, an absolute to-tween goes 36→12 and a
		// relative one goes 36→48. An absolute from-tween goes 12→36 and a relative one goes
		// 48→36.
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

	public override void tick(float totalElapsedTime)
	{
		_target.fontSize = _startValue + _diffValue * _easeFunction(totalElapsedTime, 0, 1, _ownerTween.duration);
	}
}
