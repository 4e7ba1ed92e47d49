/// <summary>
/// Region a build is released in (store, analytics tokens, language and content differ per region).
/// </summary>
public enum ReleaseRegion
{
	International,
	China,
	MiddleEast,
	SouthEastAsia,
	Thailand,
	Calsaria,
	KOR
}
