using UnityEngine;

/// <summary>
/// Seeded random numbers: the same seed gives the same sequence, so every client of a multiplayer game rolls the same values.
/// Instance is a shared generator with a random seed.
/// </summary>
public class UnityRandom
{
	private static UnityRandom _instance;

	private System.Random _random;

	public static UnityRandom Instance
	{
		get
		{
			if (_instance == null)
				_instance = new UnityRandom();
			return _instance;
		}
	}

	public UnityRandom()
	{
		_random = new System.Random();
	}

	public UnityRandom(int seed)
	{
		_random = new System.Random(seed);
	}

	/// <summary>
	/// A float between min and max.
	/// </summary>
	public float Range(float min, float max)
	{
		return min + (float)_random.NextDouble() * (max - min);
	}

	/// <summary>
	/// An int from min (inclusive) to max (exclusive); min when max &lt;= min.
	/// </summary>
	public int Range(int min, int max)
	{
		return (max <= min) ? min : _random.Next(min, max);
	}

	/// <summary>
	/// A random point inside the unit circle.
	/// </summary>
	public Vector2 PointInACircle()
	{
		float angle = Range(0f, 360f) * Mathf.Deg2Rad;
		float radius = Mathf.Sqrt((float)_random.NextDouble());
		return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;
	}

	/// <summary>
	/// A bag handing out the items in random order, each once per round.
	/// </summary>
	public URandom.ShuffleBagCollection<T> ShuffleBag<T>(T[] items)
	{
		return new URandom.ShuffleBagCollection<T>(this, items);
	}
}
