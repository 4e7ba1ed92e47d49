using System;
using TMPro;
using UnityEngine;

/// <summary>
/// GoKit helpers fading every tk2d sprite and TextMeshPro under a GameObject; each returns the TweenFlow running the fades.
/// loop: also go through the inactive children.
/// </summary>
public static class SolvaraGoKit
{
	/// <summary>
	/// Fades to alpha, from the current alpha or from start.
	/// </summary>
	public static TweenFlow TweenTk2dTextMeshProInstancesAlphaRecursively(this GameObject go, float duration, float alpha, Action<AbstractTween> onComplete = null, float delay = 0f, bool loop = true, EaseType ease = EaseType.Linear, float? start = null)
	{
		return TweenAlpha(go, true, duration, start, alpha, onComplete, delay, loop, ease);
	}

	/// <summary>
	/// Fades from start to alpha.
	/// </summary>
	public static TweenFlow TweenTk2dTextMeshProInstancesAlphaRecursively(this GameObject go, float duration, float start, float alpha, Action<AbstractTween> onComplete = null, float delay = 0f, bool loop = true, EaseType ease = EaseType.Linear)
	{
		return TweenAlpha(go, true, duration, start, alpha, onComplete, delay, loop, ease);
	}

	/// <summary>
	/// Fades the tk2d sprites only to alpha, from the current alpha.
	/// </summary>
	public static TweenFlow TweenTk2dInstancesAlphaRecursively(GameObject go, float duration, float alpha)
	{
		return TweenAlpha(go, false, duration, null, alpha, null, 0f, true, EaseType.Linear);
	}

	/// <summary>
	/// Fades the tk2d sprites only from start to alpha.
	/// </summary>
	public static TweenFlow TweenTk2dInstancesAlphaRecursively(GameObject go, float duration, float start, float alpha, Action<AbstractTween> onComplete = null, float delay = 0f, bool loop = true, EaseType ease = EaseType.Linear)
	{
		return TweenAlpha(go, false, duration, start, alpha, onComplete, delay, loop, ease);
	}

	/// <summary>
	/// Tweens the TextMeshPros' colors from fromColor to their current colors.
	/// </summary>
	public static TweenFlow TweenTextMeshProInstancesRecursively(this GameObject go, float duration, Color fromColor)
	{
		TweenFlow flow = new TweenFlow();
		foreach (TextMeshPro textMesh in go.GetComponentsInChildren<TextMeshPro>(true))
		{
			Color toColor = textMesh.color;
			textMesh.color = fromColor;
			flow.insert(0f, new Tween(textMesh, duration, new TweenConfig().addTweenProperty(new SolvaraGoKitTextMeshProColorTweenProperty(toColor))));
		}
		flow.play();
		return flow;
	}

	private static TweenFlow TweenAlpha(GameObject go, bool textMeshes, float duration, float? start, float alpha, Action<AbstractTween> onComplete, float delay, bool includeInactive, EaseType ease)
	{
		TweenFlow flow = new TweenFlow();
		foreach (tk2dBaseSprite sprite in go.GetComponentsInChildren<tk2dBaseSprite>(includeInactive))
		{
			if (start.HasValue)
				sprite.color = WithAlpha(sprite.color, start.Value);
			flow.insert(delay, new Tween(sprite, duration, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(WithAlpha(sprite.color, alpha))).setEaseType(ease)));
		}
		if (textMeshes)
		{
			foreach (TextMeshPro textMesh in go.GetComponentsInChildren<TextMeshPro>(includeInactive))
			{
				if (start.HasValue)
					textMesh.color = WithAlpha(textMesh.color, start.Value);
				flow.insert(delay, new Tween(textMesh, duration, new TweenConfig().addTweenProperty(new SolvaraGoKitTextMeshProColorTweenProperty(WithAlpha(textMesh.color, alpha))).setEaseType(ease)));
			}
		}
		if (onComplete != null)
			flow.setOnCompleteHandler(onComplete);
		flow.play();
		return flow;
	}

	private static Color WithAlpha(Color color, float alpha)
	{
		color.a = alpha;
		return color;
	}
}
