/// <summary>
/// Element of a unit. Water beats Fire, Fire beats Nature, Nature beats Water; Light and Dark beat each other
/// (see UnitEntity.IsWeakToElement). The order indexes SolvaraColor.ElementColor1/2, trail prefabs and
/// CreepUnitTemplateData.UnitNums.
/// </summary>
public enum ElementEnum
{
    Fire,
    Water,
    Nature,
    Light,
    Dark
}
