/*
 * Gives the unit's FriendshipSkillEntity projectiles a chance to inflict the configured statuses
 * for NumTurns turns on a last hit. Init hooks the unit's FS skills: the single one of a
 * WanJiaQiu, or each one of a creep. Each new projectile is added to a list and gets the damage
 * and clean-up handlers, and its clean-up removes both handlers again. IsActive reports whether
 * any tracked projectile object is still active and empties the list once none is.
 */
using UnityEngine;
using System.Collections.Generic;

public class SmogEffectPS : PassiveSkillBase
{
    /// <summary>
    /// This is a bit mask, so several status types can be chosen together.
    /// </summary>
    [BitMask(typeof(StatusTypeEnum))]
    public StatusTypeEnum StatusTypes;

    public float PercentChance = 0.1f;
    public float PercentGainPerLvl = 0.1f;

    public int NumTurns = 2;

    UnityRandom _random;

    List<FriendshipSkillEntity> _curEntities = new List<FriendshipSkillEntity>();

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // With NumTurns 1 the text ends in " turn."; with 2 it ends in " turns.".
        return string.Format("Breath attacks have a {0} chance to inflict {1} on enemies for {2}{3}",
            (PercentChance + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%"),
            StatusTypeHelper.ToString(StatusTypes),
            NumTurns,
            (NumTurns > 1) ? " turns." : " turn.");
    }

    public override bool IsActive
    {
        get
        {
            for (int i = 0; i < _curEntities.Count; i++)
            {
                if (_curEntities[i].gameObject.activeSelf)
                {
                    return true;
                }
            }
            _curEntities.Clear();
            return false;
        }
    }

    public override void Init(UnitEntity unitEntity, int skillLvl) {
		base.Init(unitEntity, skillLvl);

        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

        WanJiaQiu userUnit = unitEntity as WanJiaQiu;

        if (userUnit != null)
        {
            userUnit.FSSkill.OnInitialiseFSProjectile += obj =>
                {
                    _curEntities.Add(obj);
                    obj.AfterFSDamageTarget += ChanceToInflictStatus;
                    obj.OnCleanUp += EntityCleanUp;
                };
        }
        else
        {
            // Any unit that is not a WanJiaQiu is treated as a creep here.
            CreepUnit creepUnit = unitEntity as CreepUnit;
            for (int i = 0; i < creepUnit.FSSkills.Length; i++)
            {
                creepUnit.FSSkills[i].OnInitialiseFSProjectile += obj =>
                {
                    _curEntities.Add(obj);
                    obj.AfterFSDamageTarget += ChanceToInflictStatus;
                    obj.OnCleanUp += EntityCleanUp;
                };
            }
        }
    }

    void ChanceToInflictStatus(FriendshipSkillEntity fsEntity, DamageObject dmgObj, bool lastHit)
    {
        // Only the last hit rolls, so a multi-hit projectile gets one chance rather than one per
        // hit.
        if (!lastHit) { return; }

        if (dmgObj.Target == null) { return; }

        // A roll above the chance returns. For example, a chance of 0.3 succeeds on rolls up to
        // 0.3.
        if (PercentChance + PercentGainPerLvl * (_skillLvl - 1) < _random.Range(0f, 1f))
        {
            return;
        }

        StatusTypeHelper.SetStatusOnTarget(dmgObj.Target, StatusTypes, _unitEntity, name, NumTurns);
        SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(dmgObj.WorldPos, "SMOG", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.7f);
    }

    void EntityCleanUp(FriendshipSkillEntity fsEntity)
    {
        // Unhooks both handlers so the entity no longer calls into this skill after clean-up.
        fsEntity.AfterFSDamageTarget -= ChanceToInflictStatus;
        fsEntity.OnCleanUp -= EntityCleanUp;
    }
}
