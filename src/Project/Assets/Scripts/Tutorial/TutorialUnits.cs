/// <summary>
/// Holds fixed unit ids that the tutorial steps for fusion and evolution use.
/// </summary>
public static class TutorialUnits {
	public static readonly int FUSION_UNIT = 170; //cronabot
	public static readonly int EVOLVE_MAT_1 = 56; // cosmoworm
	public static readonly int EVOLVE_UNIT = 64; // HydraBot
	public static readonly int UNIT_AFTER_EVOLVE = 65; //mantepile
}
