using UnityEngine;

/// <summary>
/// Random helpers for visual effects (not seeded).
/// </summary>
public static class MyRandom
{
	/// <summary>
	/// -1 or 1.
	/// </summary>
	public static int Sign
	{
		get { return (Random.value < 0.5f) ? -1 : 1; }
	}
}
