// Stand-in for GoKit's ease types and Robert Penner's easing equations (prime31's tween library, not rebuilt):
// each ease maps the part of the duration gone (0..1) to the part of the change made; Punch goes out and back.
// The equation classes take (time, begin, change, duration).
using System;

/// <summary>
/// This stub holds only some of GoKit's ease types. GoKit also has others, such as SineIn,
/// QuartInOut, ExpoInOut and the In and InOut forms of Back, Elastic and Bounce. So most members
/// here also have other numeric values than the same names in GoKit.
/// </summary>
public enum EaseType
{
	Linear, SineInOut, QuadIn, QuadOut, QuadInOut, CubicIn, CubicOut, CubicInOut, QuartIn, QuartOut,
	QuintIn, QuintOut, QuintInOut, ExpoIn, ExpoOut, CircIn, CircOut, BackOut, ElasticOut, BounceOut, Punch
}

static class Ease
{
	static float InOut(Func<float, float> easeIn, float x) => x < 0.5f ? easeIn(2 * x) / 2 : 1 - easeIn(2 - 2 * x) / 2;
	static float Out(Func<float, float> easeIn, float x) => 1 - easeIn(1 - x);
	static float Pow(float x, float p) => (float)Math.Pow(x, p);

	internal static float ExpoIn(float x) => x <= 0 ? 0 : Pow(2, 10 * x - 10);

	static float BounceOut(float x)
	{
		const float n = 7.5625f, d = 2.75f;
		if (x < 1 / d) return n * x * x;
		if (x < 2 / d) return n * (x -= 1.5f / d) * x + 0.75f;
		if (x < 2.5f / d) return n * (x -= 2.25f / d) * x + 0.9375f;
		return n * (x -= 2.625f / d) * x + 0.984375f;
	}

	internal static Func<float, float> normalized(EaseType type)
	{
		switch (type)
		{
			case EaseType.SineInOut: return x => (1 - (float)Math.Cos(Math.PI * x)) / 2;
			case EaseType.QuadIn: return x => x * x;
			case EaseType.QuadOut: return x => Out(y => y * y, x);
			case EaseType.QuadInOut: return x => InOut(y => y * y, x);
			case EaseType.CubicIn: return x => x * x * x;
			case EaseType.CubicOut: return x => Out(y => y * y * y, x);
			case EaseType.CubicInOut: return x => InOut(y => y * y * y, x);
			case EaseType.QuartIn: return x => Pow(x, 4);
			case EaseType.QuartOut: return x => Out(y => Pow(y, 4), x);
			case EaseType.QuintIn: return x => Pow(x, 5);
			case EaseType.QuintOut: return x => Out(y => Pow(y, 5), x);
			case EaseType.QuintInOut: return x => InOut(y => Pow(y, 5), x);
			case EaseType.ExpoIn: return ExpoIn;
			case EaseType.ExpoOut: return x => x >= 1 ? 1 : Out(ExpoIn, x);
			case EaseType.CircIn: return x => 1 - (float)Math.Sqrt(1 - x * x);
			case EaseType.CircOut: return x => (float)Math.Sqrt(1 - (x - 1) * (x - 1));
			case EaseType.BackOut: return x => 1 + 2.70158f * Pow(x - 1, 3) + 1.70158f * (x - 1) * (x - 1);
			case EaseType.ElasticOut: return x => x <= 0 ? 0 : x >= 1 ? 1 : Pow(2, -10 * x) * (float)Math.Sin((10 * x - 0.75f) * 2 * Math.PI / 3) + 1;
			case EaseType.BounceOut: return BounceOut;
			case EaseType.Punch: return x => x <= 0 || x >= 1 ? 0 : Pow(2, -10 * x) * (float)Math.Sin(x * 2 * Math.PI / 0.3f);
			default: return x => x;
		}
	}

	// (time, begin, change, duration); a tween of no duration is at its end.
	internal static Func<float, float, float, float, float> function(EaseType type)
	{
		Func<float, float> f = normalized(type);
		return (t, b, c, d) => b + c * (d > 0 ? f(t / d) : f(1));
	}
}

public static class Exponential
{
	public static float EaseIn(float t, float b, float c, float d) => b + c * Ease.ExpoIn(t / d);
	public static float EaseOut(float t, float b, float c, float d) => b + c * (t >= d ? 1 : 1 - Ease.ExpoIn(1 - t / d));
}

public static class Quadratic
{
	public static float EaseOut(float t, float b, float c, float d) => b - c * (t /= d) * (t - 2);
}

public static class Quintic
{
	public static float EaseOut(float t, float b, float c, float d) => b + c * ((float)Math.Pow(t / d - 1, 5) + 1);
}
