/*
 * Heals one unit by a level-scaled fraction of the caster's REC, delivered when a travelling heal
 * effect finishes. For a WanJiaQiu caster the target is the current active player unit; for any
 * other caster it is the creep with the lowest HP ratio that is not flagged as a machine. The
 * amount is fixed at activation, scaled by the caster's FS multiplier, and set to zero if either
 * unit has Fester stacks. The HealTargetEffect callback then clears _isActive and applies the
 * heal.
 */
using System.Collections.Generic;
using UnityEngine;

public class HealFS : FriendshipSkillBase
{
	public float PercentageHeal;
    public float PercentGainPerLvl;
    public HealTargetEffect HealEffectPrefab;

    private bool _isActive;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Recovers health equal to " + (PercentageHeal + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's REC.";
    }

    public override bool IsActive
    {
        get { return _isActive; }
    }

    public override void Activate()
    {
        base.Activate();
        _isActive = true;

        UnitEntity target = null;
        if(_unitEntity as WanJiaQiu)
        {
            target = CoreGameManager.Instance.CurActivePlayerUnit;
        }
        else
        {
            // The first eligible creep is always taken, and later ones replace it only with a
            // strictly lower ratio, so ties keep the earlier creep.
            float tgtHealthRatio = 1;
            List<CreepUnit> creeps = CoreGameManager.Instance.CreepUnits;
            for (int i = 0; i < creeps.Count; i++)
            {
                if (creeps[i] && !creeps[i].StatusControl.Parameters.Machine)
                {
                    float hlthRatio = creeps[i].CurHp / (float)creeps[i].TotMing;
                    if (target == null || hlthRatio < tgtHealthRatio)
                    {
                        target = creeps[i];
                        tgtHealthRatio = hlthRatio;
                    }
                }
            }
        }

        // With no target the skill ends at once without any effect or sound.
        if(target == null)
        {
            _isActive = false;
            return;
        }

        // For example, a TotHuiFu of 200 at level 3 with 0.5 + 0.1 * 2 = 0.7 and a multiplier of 1
        // gives 140.
        var recoveryAmt = Utility.FloatToInt(_unitEntity.TotHuiFu * (PercentageHeal + PercentGainPerLvl * (_skillLvl - 1)) * _unitEntity.StatusControl.Parameters.FSMultiplier);
        if(target.StatusControl.Parameters.FesterStack > 0 || _unitEntity.StatusControl.Parameters.FesterStack > 0)
        {
            recoveryAmt = 0;
        }
        if(ActivateSkillSfx != null)
        {
            tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
        }
        GameObject efx = ObjectPoolManager.InstantiateGO(HealEffectPrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
        var healFsEfx = efx.GetComponent<HealTargetEffect>();
        healFsEfx.Play(_unitEntity, target, () => 
            {
                _isActive = false;
                // The target may have been destroyed while the effect travelled, so the heal is
                // applied only if it still exists.
                if(target)
                {
                    target.RecoverHealth(_unitEntity, this, recoveryAmt);
                }
            });
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
    }
}
