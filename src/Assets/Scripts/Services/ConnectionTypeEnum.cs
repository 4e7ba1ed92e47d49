/// <summary>
/// Kind of backend a build talks to.
/// </summary>
public enum ConnectionTypeEnum
{
	Development
}
