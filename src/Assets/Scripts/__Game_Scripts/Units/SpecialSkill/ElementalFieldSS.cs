/// <summary>
/// Removes a share of each enemy's current health: every non-null unit on the opposing team gets a
/// damage object whose base damage is the level-scaled ratio of that unit's CurHp, carrying the
/// caster's element and no extra damage. The damage is dealt straight away through the caster,
/// after which the skill deactivates.
/// </summary>
public class ElementalFieldSS : SpecialSkillBase
{
    public float BasePercentage;
    public float PercentGainPerLvl = 10;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "All enemies lose " + (BasePercentage + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of their current Health.";
    }

    public override void Activate()
    {
        base.Activate();

        var teamIndex = CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex);
        var targets = CoreGameManager.Instance.GetUnitsFromTeam(teamIndex);

        for (int i = 0; i < targets.Length; i++)
        {
            if (targets[i] != null)
            {
                // Damage is built by hand from current health, not attack; for example CurHp 800
                // at a 0.25 ratio gives 200 before Utility.FloatToInt.
                var dmgObj = new DamageObject()
                {
                    WorldPos = targets[i].transform.position,
                    Originator = _unitEntity,
                    Target = targets[i],
                    Element = _unitEntity.AssignedUnitData.Elem,
                    OriginalDmg = Utility.FloatToInt(targets[i].CurHp * (BasePercentage + PercentGainPerLvl * (_skillLvl - 1))),
                    AdditionalDmg = 0
                };
                _unitEntity.DealDamageToTargetInDmgObj(dmgObj);
            }
        }

        Deactivate();
    }
}
