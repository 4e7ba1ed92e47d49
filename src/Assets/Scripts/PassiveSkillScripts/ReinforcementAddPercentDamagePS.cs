/*
 * Raises the damage of FriendshipSkillEntity projectiles fired by allies of a chosen element, but
 * only when this unit is the one that sets them off. Init subscribes to the before-activation
 * event of each matching WanJiaQiu ally. That handler attaches or detaches the projectile hook,
 * depending on whether the activator is this unit. Each new projectile then gets a damage hook
 * that adds a level-scaled share of its base damage, and the projectile's clean-up event removes
 * both hooks. When the player's turn ends, the projectile hook is also taken off each ally's
 * skill.
 */
using UnityEngine;

public class ReinforcementAddPercentDamagePS : PassiveSkillBase
{
    public ElementEnum AffectedElement;

    public float BasePercentBonus = 0.1f;
    public float PercentGainPerLvl = 0.1f;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return string.Format("Support skills of {0} allies that are activated by this unit deal {1} more damage.",
            AffectedElement.ToString(), (BasePercentBonus + (skillLvl - 1)*PercentGainPerLvl).ToString("#0.#%"));
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        CreepUnit creepUnit = unitEntity as CreepUnit;

        if (creepUnit != null)
        {
            // A creep unit only gets a warning here; the rest of Init still runs.
            Debug.LogWarning("This is a UserUnit only skill!");
        }

        var allies = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(unitEntity.TeamIndex);


        for (int i = 0; i < allies.Length; i++)
        {
            if (allies[i] == null)
            {
                continue;
            }

            if (AffectedElement != allies[i].AssignedUnitData.Elem)
            {
                continue;
            }

            // Only WanJiaQiu allies are hooked. Allies of the element that are other unit types
            // are passed over.
            WanJiaQiu userUnit = allies[i] as WanJiaQiu;

            if (userUnit != null)
            {
                userUnit.BeforeFSActivate += HandleBeforeFSActivate;

                SolvaraMonoSingleton<CoreGameManager>.Instance.OnPlayerTurnEnd += () =>
                {
                    userUnit.FSSkill.OnInitialiseFSProjectile -= HandleOnInitialiseFSProjectile;
                };
            }
        }
    }

    void HandleBeforeFSActivate(FriendshipSkillBase fs, UnitEntity unit)
    {
        if (unit == _unitEntity)
        {
            fs.OnInitialiseFSProjectile += HandleOnInitialiseFSProjectile;
        }
        else
        {
            // Another unit triggered the skill, so any hook left from an earlier activation by
            // this unit is taken off.
            fs.OnInitialiseFSProjectile -= HandleOnInitialiseFSProjectile;
        }
    }

    void HandleOnInitialiseFSProjectile(FriendshipSkillEntity fsEntity)
    {
        fsEntity.BeforeFSDamageTarget += HandleBeforeFSDamageTarget;
        fsEntity.OnCleanUp += HandleEntityCleanUp;
    }

    void HandleBeforeFSDamageTarget(FriendshipSkillEntity fsEntity, DamageObject dmgObj, bool lastHit)
    {
        // Example: base 0.1, gain 0.1 and level 3 give 0.3. On 95 base damage that adds
        // floor(28.5) = 28.
        dmgObj.AdditionalDmg += Mathf.FloorToInt((BasePercentBonus + (_skillLvl-1)*PercentGainPerLvl)*dmgObj.OriginalDmg);
    }

    void HandleEntityCleanUp(FriendshipSkillEntity fsEntity)
    {
        fsEntity.BeforeFSDamageTarget -= HandleBeforeFSDamageTarget;
        fsEntity.OnCleanUp -= HandleEntityCleanUp;
    }
}
