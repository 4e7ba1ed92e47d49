/*
 * On every turn change, rolls a level-scaled chance to shield one teammate with an immunity status
 * for Duration turns. The turn handler only rolls and, on success, queues a coroutine on the
 * fixed-update controller. The coroutine picks a random non-null teammate, plays the aura effect
 * moving from this unit to that teammate, and applies or refreshes the immunity once the animation
 * has finished. Both subscriptions are removed when the unit leaves the game.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class ProtectorPS : PassiveSkillBase
{
    public float PercentChance;
    public float PercentGainPerLvl;
    public int Duration = 2;
    public UnitEntitySSAuraAnimationEffect AuraEffect;

    private UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false) {
        
        return "At the start of every turn, this unit has a " + (PercentChance + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " chance to grant a random teammate immunity to all negative ailments for " + Duration + " turns.";
    }

    public override void Init (UnitEntity unitEntity, int skillLvl)
    {
        base.Init (unitEntity, skillLvl);
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
        
        var coreGameManager = SolvaraMonoSingleton<CoreGameManager>.Instance;
        coreGameManager.OnTurnChanged += HandleOnTurnChanged;
        unitEntity.OnRemoveFromGame += HandleOnDeath;
    }
    
    private void HandleOnTurnChanged ()
    {
        // This runs on every turn change, not only on this unit's team's turns.
        if (_random.Range(0f, 1f) < PercentChance + PercentGainPerLvl * (_skillLvl - 1))
        {
            SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator (ActivationCoroutine ());
        }
    }

    System.Collections.IEnumerator ActivationCoroutine()
    {
        UnitEntity target = null;
        UnitEntity[] teamUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam (_unitEntity.TeamIndex);
        // Scanning from a random offset with wrap-around takes the first non-null slot; with 5
        // slots, a start of 3 and slot 3 empty, slot 4 is chosen.
        int randomIdx = _random.Range(0, teamUnits.Length);
        for (int i = 0; i < teamUnits.Length; i++)
        {
            int idx = (i + randomIdx) % teamUnits.Length;
            if (target == null && teamUnits[idx] != null)
            {
                target = teamUnits[idx];
                break;
            }
        }
        
        var effect = ObjectPoolManager.InstantiateGO(AuraEffect.gameObject).GetComponent<UnitEntitySSAuraAnimationEffect>();
        effect.CasterUnit = _unitEntity;
        effect.Activate ();
        // Each resume adds one fixed timestep, so the wait is counted in fixed steps, about 25 to
        // 26 at a 0.02 s timestep for this 0.5 s pause.
        float t = 0f;
        while (t <= 0.5f)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }
        effect.TransferToUnitTween (target);
        t = 0f; 
        // The 1.5 factor waits half a tween length beyond the transfer before the effect is
        // deactivated.
        while (t <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }
        effect.Deactivate();

        SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(target.transform.position, "PROTECTED", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.8f);
        // Immunity is applied only after the animation, and the lookup by this skill and unit
        // means a repeat grant resets the timer instead of stacking.
        ImmunityStatus immuneStatus = target.StatusControl.Find<ImmunityStatus>(name, _unitEntity);
        if (immuneStatus == null)
        {
            immuneStatus = new ImmunityStatus();
            immuneStatus.Name = name;
            immuneStatus.Duration = Duration;
            target.StatusControl.Add (immuneStatus, _unitEntity);
        }
        else
        {
            immuneStatus.Duration = Duration;
            immuneStatus.Remaining = immuneStatus.Duration;
        }
    }
    
    private void HandleOnDeath (UnitEntity unit)
    {
        SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged -= HandleOnTurnChanged;
        _unitEntity.OnRemoveFromGame -= HandleOnDeath;
    }
}
