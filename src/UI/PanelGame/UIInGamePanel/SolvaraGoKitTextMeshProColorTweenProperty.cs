/*
 * Fixes both ends of the tween when it first starts and lerps between them on each tick. Plain
 * mode uses only the top pair and writes the text's color. Gradient mode lerps the top and bottom
 * pairs into the gradient corners. In a from-tween the given end is the start and the text's
 * current colour is the end.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// GoKit tween property: the color of a TextMeshPro, or its vertex gradient (top and bottom colors).
/// </summary>
public class SolvaraGoKitTextMeshProColorTweenProperty : AbstractTweenProperty
{
	private bool _gradient;
	private Color _endTop;
	private Color _endBottom;
	private Color _fromTop;
	private Color _fromBottom;
	private Color _toTop;
	private Color _toBottom;
	private TextMeshPro _target;

	public SolvaraGoKitTextMeshProColorTweenProperty(Color endValue)
	{
		_endTop = endValue;
	}

	public SolvaraGoKitTextMeshProColorTweenProperty(Color endTopColor, Color endBottomColor)
	{
		_gradient = true;
		_endTop = endTopColor;
		_endBottom = endBottomColor;
	}

	public override bool validateTarget(object target)
	{
		return target is TextMeshPro;
	}

	public override void prepareForUse()
	{
		_target = (TextMeshPro)_ownerTween.target;
		// Plain mode reads color and gradient mode reads the top-left corner. The bottom corner is
		// always read but only used in gradient mode.
		Color curTop = _gradient ? _target.colorGradient.topLeft : _target.color;
		Color curBottom = _target.colorGradient.bottomLeft;
		_fromTop = _ownerTween.isFrom ? _endTop : curTop;
		_toTop = _ownerTween.isFrom ? curTop : _endTop;
		_fromBottom = _ownerTween.isFrom ? _endBottom : curBottom;
		_toBottom = _ownerTween.isFrom ? curBottom : _endBottom;
	}

	public override void tick(float totalElapsedTime)
	{
		float t = _easeFunction(totalElapsedTime, 0, 1, _ownerTween.duration);
		if (!_gradient)
		{
			_target.color = Color.Lerp(_fromTop, _toTop, t);
			return;
		}
		VertexGradient gradient = _target.colorGradient;
		// VertexGradient is a struct, so the copy must be assigned back after editing. Left and
		// right corners get the same colour, so any different right-hand colours are overwritten.
		gradient.topLeft = gradient.topRight = Color.Lerp(_fromTop, _toTop, t);
		gradient.bottomLeft = gradient.bottomRight = Color.Lerp(_fromBottom, _toBottom, t);
		_target.colorGradient = gradient;
	}
}
