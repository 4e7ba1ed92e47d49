/// <summary>
/// When a chapter is open: AlwaysOpen (the default) always; Daily and Weekly repeat, OneOff opens once,
/// between the activate and deactivate times; Normal only by its time offsets, showing no timing.
/// </summary>
public enum CycleTypeEnum
{
	AlwaysOpen,
	Normal,
	Daily,
	Weekly,
	OneOff
}
