using System;

/// <summary>
/// A creep a skill can spawn; the unit number depends on the element of the spawning unit.
/// </summary>
[Serializable]
public class CreepUnitTemplateData
{
	public CreepUnitData CreepUnit;

	/// <summary>
	/// Unit number per ElementEnum value
	/// </summary>
	public int[] UnitNums;
}
