/*
 * Holds the game's fixed colours as static readonly Unity Colors. These are per-element light and
 * dark tones, gathered into two arrays indexed by the element's integer value, plus paired colours
 * for each hit kind and plain UI colours. The two lookup methods cast the element to int and index
 * those arrays.
 */
using UnityEngine;

/// <summary>
/// The game's palette: element colours (1: light tone, 2: dark tone; indexed by ElementEnum), toast and UI colours.
/// </summary>
public static class SolvaraColor
{
	public static readonly Color Fire1 = new Color(1f, 0.6f, 0.2f);
	public static readonly Color Fire2 = new Color(0.85f, 0.15f, 0.05f);
	public static readonly Color Water1 = new Color(0.35f, 0.85f, 1f);
	public static readonly Color Water2 = new Color(0.05f, 0.4f, 0.9f);
	public static readonly Color Grass1 = new Color(0.6f, 1f, 0.3f);
	public static readonly Color Grass2 = new Color(0.1f, 0.6f, 0.1f);
	public static readonly Color Light1 = new Color(1f, 1f, 0.65f);
	public static readonly Color Light2 = new Color(1f, 0.75f, 0.15f);
	public static readonly Color Dark1 = new Color(0.85f, 0.55f, 1f);
	public static readonly Color Dark2 = new Color(0.45f, 0.1f, 0.7f);

	/// <summary>
	/// The order here must follow ElementEnum (Fire, Water, Nature, Light, Dark), with Grass
	/// standing for Nature. Reordering either the enum or these arrays gives elements the wrong
	/// colours.
	/// </summary>
	public static readonly Color[] ElementColor1 = { Fire1, Water1, Grass1, Light1, Dark1 };
	public static readonly Color[] ElementColor2 = { Fire2, Water2, Grass2, Light2, Dark2 };

	/// <summary>
	/// Each hit kind comes as a pair like the element colours, with 1 the lighter tone and 2 the
	/// deeper one.
	/// </summary>
	public static readonly Color Weakness1 = new Color(1f, 0.95f, 0.3f);
	public static readonly Color Weakness2 = new Color(1f, 0.45f, 0f);
	public static readonly Color Critical1 = new Color(1f, 0.5f, 0.5f);
	public static readonly Color Critical2 = new Color(0.8f, 0f, 0.1f);
	public static readonly Color Reflect1 = new Color(0.85f, 0.95f, 1f);
	public static readonly Color Reflect2 = new Color(0.5f, 0.6f, 0.9f);

	public static readonly Color Red = new Color(1f, 0.25f, 0.25f);
	public static readonly Color Green = new Color(0.3f, 0.9f, 0.3f);
	public static readonly Color Yellow = new Color(1f, 0.9f, 0.2f);
	/// <summary>
	/// This is white with zero alpha, so fading towards it changes only the alpha and leaves the
	/// RGB as it is.
	/// </summary>
	public static readonly Color Transparent = new Color(1f, 1f, 1f, 0f);

	/// <summary>
	/// Colour of each player in a multiplayer game (P1..P5).
	/// </summary>
	public static readonly Color[] PlayersColor = { new Color(0.3f, 0.7f, 1f), new Color(1f, 0.4f, 0.4f), new Color(0.4f, 1f, 0.4f), new Color(1f, 0.85f, 0.3f), new Color(0.8f, 0.5f, 1f) };

	public static Color GetElementColor1(ElementEnum element)
	{
		// An element value outside 0..4, such as a cast integer, throws IndexOutOfRangeException.
		return ElementColor1[(int)element];
	}

	public static Color GetElementColor2(ElementEnum element)
	{
		return ElementColor2[(int)element];
	}
}
