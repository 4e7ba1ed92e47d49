/// <summary>
/// Names of GoKit's types as the older panels spell them (NotKit.TweenState.Running).
/// </summary>
public static class NotKit
{
	public static class TweenState
	{
		public const global::TweenState Running = global::TweenState.Running;
	}
}
