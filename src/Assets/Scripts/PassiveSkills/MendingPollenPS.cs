/*
 * Makes the owner's Spore Burst projectiles heal each allied unit they find by a level-scaled
 * share of the owner's TotHuiFu, at most once per unit per turn. Init hooks projectile creation on
 * matching FS skills, and each projectile gets a target handler that it removes on cleanup.
 * _healedBefore records the unit indices already healed and is cleared on every turn change until
 * the owner leaves the game.
 */
using UnityEngine;
using System.Collections.Generic;

public class MendingPollenPS : PassiveSkillBase
{
    [BitMask(typeof(PollenAffectedSkill))]
    public PollenAffectedSkill AffectedFS;

    public float PercentToHeal = 50f;
    public float PercentGainPerLvl = 1f;

    /// <summary>
    /// Keyed by UnitIdx. HashSet.Add returns false for an index already present, which blocks a
    /// second heal in the same turn.
    /// </summary>
    private HashSet<int> _healedBefore = new HashSet<int>();

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Allies in the radius of Spore Burst will be healed for " + (PercentToHeal + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's REC.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        WanJiaQiu wanjiaqiu = unitEntity as WanJiaQiu;
        if (wanjiaqiu != null)
        {
            // A WanJiaQiu owner needs SporeBurst in the flags and a SporeBurstFS as its FS skill.
            // Otherwise an error is logged and Init returns before the turn and removal hooks are
            // added.
            if ((AffectedFS & PollenAffectedSkill.SporeBurst) > 0 && wanjiaqiu.FSSkill as SporeBurstFS != null)
            {
                wanjiaqiu.FSSkill.OnInitialiseFSProjectile += HandleOnInitialiseProjectile;
            }
            else
            {
                Debug.LogError("Assigning PS on non related FS");
                return;
            }
        }
        else
        {
            CreepUnit creepUnit = unitEntity as CreepUnit;
            for (int i = 0; i < creepUnit.FSSkills.Length; i++)
            {
                if ((AffectedFS & PollenAffectedSkill.SporeBurst) > 0 && creepUnit.FSSkills[i] as SporeBurstFS != null)
                {
                    creepUnit.FSSkills[i].OnInitialiseFSProjectile += HandleOnInitialiseProjectile;
                }
            }
        }

        CoreGameManager.Instance.OnTurnChanged += HandleOnTurnChanged;
        unitEntity.OnRemoveFromGame += HandleOnDeath;
    }

    private void HandleOnTurnChanged()
    {
        _healedBefore.Clear();
    }

    private void HandleOnDeath(UnitEntity unit)
    {
        CoreGameManager.Instance.OnTurnChanged -= HandleOnTurnChanged;
        _unitEntity.OnRemoveFromGame -= HandleOnDeath;
    }

    private void HandleOnInitialiseProjectile(FriendshipSkillEntity obj)
    {
        obj.FindUnitsInFS += HandleFindTargetsInFSEntity;
        obj.OnCleanUp += HandleFSEntityCleanUp;
    }

    private void HandleFSEntityCleanUp(FriendshipSkillEntity obj)
    {
        obj.FindUnitsInFS -= HandleFindTargetsInFSEntity;
        obj.OnCleanUp -= HandleFSEntityCleanUp;
    }

    private void HandleFindTargetsInFSEntity(FriendshipSkillEntity fsEntity, UnitEntity unitEntity)
    {
        // Units on other teams are ignored even when they are inside the burst.
        if (unitEntity.TeamIndex == _unitEntity.TeamIndex)
        {
            if (_healedBefore.Add(unitEntity.UnitIdx))
            {
                int heal = Mathf.RoundToInt(_unitEntity.TotHuiFu * (PercentToHeal + PercentGainPerLvl * (_skillLvl - 1)));
                unitEntity.RecoverHealth(_unitEntity, this, heal);
            }
        }
    }
}

/// <summary>
/// A flags enum, so AffectedFS can select several skills, although only SporeBurst is defined.
/// </summary>
[System.Flags]
public enum PollenAffectedSkill
{
    None        = 0,
    SporeBurst  = 1 << 0,
}
