/// <summary>
/// The kinds of world: main campaign, event and battle tower.
/// </summary>
public enum WorldTypeEnum
{
	MainCampaign,
	Event,
	BattleTower
}
