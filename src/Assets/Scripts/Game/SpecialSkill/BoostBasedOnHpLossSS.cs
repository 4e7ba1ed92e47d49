/*
 * Grants a timed stat boost that grows with how much HP the target has lost. Activate queues
 * ActivationCoroutine, which picks the target. When the owner is a WanJiaQiu, the target is the
 * active player unit; otherwise it is an ally chosen by HP rules, with bosses preferred. If the
 * target is another unit, the aura is tweened over to it first. The bonus is then computed,
 * applied as a status for Duration turns, and shown with a power-boost effect whose particle
 * duration sets how long the skill stays active. Input is locked and restored only on the
 * WanJiaQiu path.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class BoostBasedOnHpLossSS : SpecialSkillBase
{
    [BitMask(typeof(ModifierTypeEnum))]
    public ModifierTypeEnum Modifiers;
    public PowerBoostEffect PowerBoostPrefab;
    public float BasePercentBonusPerUnit = 0.01f;
    public float PercentGainPerUnitPerLvl = 0.002f;
    public float MaxBonus = 0.05f;
    public float HpLossUnit = 0.05f; //for every HpLossUnit increments hp is lost, percent is gained
    public int Duration = 1;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // The creep wording describes an ally as the target instead of the active unit.
        if (creepVersion)
        {
            return "An ally's " + ModifierTypeHelper.ToString(Modifiers) + " is increased by " + (BasePercentBonusPerUnit + (PercentGainPerUnitPerLvl * (skillLvl - 1))).ToString("#0.#%")
                    + " for every " + HpLossUnit.ToString("#0.#%") + " HP it had lost, for " + Duration + (Duration > 1 ? " turns." : " turn.") + " Capped at " + MaxBonus.ToString("#0.#%") + ".";
        }

        return "Active unit's " + ModifierTypeHelper.ToString(Modifiers) + " is increased by " + (BasePercentBonusPerUnit + (PercentGainPerUnitPerLvl * (skillLvl - 1))).ToString("#0.#%")
                    + " for every " + HpLossUnit.ToString("#0.#%") + " HP lost, for " + Duration + (Duration > 1 ? " turns." : " turn.") + " Capped at " + MaxBonus.ToString("#0.#%") + "."; 
    }

    public override void Activate()
    {
        base.Activate();

        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivationCoroutine());   
    }

    IEnumerator ActivationCoroutine()
    {
        float t = 0f;
        
        //find target
        UnitEntity target = null;
        WanJiaQiu userUnit = _unitEntity as WanJiaQiu;
        if (userUnit != null) //if WanJiaQiu, it always targets the active unit
        {
            //find active unit
            target = CoreGameManager.Instance.CurActivePlayerUnit;
            CoreGameInputController.Instance.EnableUserInput = false;
        }
        else
        {
            UnitEntity[] targets = CoreGameManager.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
            List<UnitEntity> nonNullTargets = new List<UnitEntity>();

            //if bosses are in battle, check only bosses
            bool containsBoss = false;
            // The first boss found clears any non-bosses already collected. After that only bosses
            // are added, so bosses win whenever any are present.
            for (int i = 0; i < targets.Length; ++i)
            {
                if (targets[i] == null)
                    continue;
                
                CreepUnit targetCreep = targets[i] as CreepUnit;
                if (targetCreep.IsBoss) //target needs to be non null
                {
                    if (!containsBoss)
                        nonNullTargets.Clear();

                    containsBoss = true;
                    nonNullTargets.Add(targetCreep); 
                    continue;   
                }

                if (!containsBoss)
                    nonNullTargets.Add(targetCreep);
            }

            //find a random non-dead target, with the highest HP
            nonNullTargets.Sort((x, y) =>
            {
                int xHP = x.TotMing;
                int yHP = y.TotMing;
                if (yHP.CompareTo(xHP) != 0) //if not then sort by HP descending
                    return yHP.CompareTo(xHP);
                //HP values are the same, sort by whatever unit has HP closest to 2/3
                return Mathf.Abs((float)x.CurHp / (float)x.TotMing - 0.67f).CompareTo(Mathf.Abs((float)y.CurHp / (float)y.TotMing - 0.67f));
            });
            if (nonNullTargets.Count > 0)
                target = nonNullTargets[0];
        }
        
        if (target == null) //if null
            yield break;

        // The aura moves to another target by tween, and the wait of 1.5× the tween duration lets
        // it arrive before the boost is applied.
        if (target != _unitEntity)
        {
            _auraEffect.TransferToUnitTween(target);
            //settle delay
            t = 0f;
            while (t <= (UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f))
            {
                yield return null;
                t += Time.fixedDeltaTime;
            }
        }

        // The target can be destroyed during the transfer wait.
        if (target == null) //if null, rare edge case
            yield break;

        //get the totHealth of the target
        int totalHp = target.TotMing;
        // For a WanJiaQiu, HP loss is measured against the team's maximum HP rather than the
        // unit's own.
        if (userUnit != null) //if WanJiaQiu
        {
            if (userUnit.TeamIndex == 1)
                totalHp = CoreGameManager.Instance.Team1MaxHP;
            else
                totalHp = CoreGameManager.Instance.Team2MaxHP;
        }

        //check how much hp was lost by the target
        float percent = (BasePercentBonusPerUnit + (PercentGainPerUnitPerLvl * (_skillLvl - 1))) * (int)(((1f - ((float)target.CurHp / (float)totalHp)) / HpLossUnit));
        // The clamp guarantees at least one step's bonus even with no HP lost, and never more than
        // MaxBonus.
        percent = Mathf.Clamp(percent, BasePercentBonusPerUnit + (PercentGainPerUnitPerLvl * (_skillLvl - 1)), MaxBonus);
        ModifierTypeHelper.SetStatusOnTarget(target, Modifiers, _unitEntity, name, percent, Duration);

        GameObject effectGO = ObjectPoolManager.InstantiateGO(PowerBoostPrefab.gameObject, target.transform.position, Quaternion.identity);
        PowerBoostEffect effect = effectGO.GetComponent<PowerBoostEffect>();
        effectGO.transform.parent = target.transform;
        // The effect is parented to the target so it follows it, and its aura particle duration
        // sets the wait before deactivating.
        effect.Play(target, SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);
        //delay
        float effectDuration = effect.AuraParticleSys.duration;
        t = 0f;
        while (t <= effectDuration)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        Deactivate();

        if (userUnit != null) //enable input for WanJiaQiu
            CoreGameInputController.Instance.EnableUserInput = true;
    }
}
