using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lets the active player unit heal each different ally it bumps into for the rest of the turn.
/// Activate locks input, moves the aura to the active unit and, after 1.5 times the transfer
/// duration, plays a boost effect, subscribes to that unit's collisions and to the end of the
/// player turn, and unlocks input. Each collision heals a unit from the caster's REC once per
/// activation; Deactivate removes both subscriptions and clears the list of bumped units.
/// </summary>
public class HealingStrikeSS : SpecialSkillBase
{
    public PowerBoostEffect PowerBoostPrefab;
    public float BasePercentHeal;
    public float PercentGainPerLvl;

    private WanJiaQiu _skillActiveOnUnit;
    /// <summary>
    /// Tracks units already healed in this activation; Deactivate clears it so the next cast starts
    /// empty.
    /// </summary>
    private List<UnitEntity> _uniqueUnitsBumped = new List<UnitEntity>();

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Active unit's strikes heal allies by " + (BasePercentHeal + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's REC for every unique ally it bumps into for 1 turn.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        // Only logs an error when the caster is not a WanJiaQiu; initialisation still completes
        // through the base call.
        var userUnit = unitEntity as WanJiaQiu;

        if (userUnit == null)
        {
            Debug.LogError("HealingStrikeSS is User unit only skill");
            return;
        }
    }

    public override void Activate()
    {
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
        // The aura is sent to the active unit even when the caster is that unit.
        _auraEffect.TransferToUnitTween(CoreGameManager.Instance.CurActivePlayerUnit);
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f
        , () =>
        {
            var effectGO = ObjectPoolManager.InstantiateGO(PowerBoostPrefab.gameObject, CoreGameManager.Instance.CurActivePlayerUnit.transform.position, Quaternion.identity);
            var effect = effectGO.GetComponent<PowerBoostEffect>();
            effectGO.transform.parent = CoreGameManager.Instance.CurActivePlayerUnit.transform;
            effect.Play(CoreGameManager.Instance.CurActivePlayerUnit, SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);
            // Subscriptions are made inside the delayed callback, so collisions during the aura
            // transfer are not handled.
            _skillActiveOnUnit = CoreGameManager.Instance.CurActivePlayerUnit;
            _skillActiveOnUnit.CollidedWithUserUnit += HandleCollisionWithUserUnit;
            CoreGameManager.Instance.OnPlayerTurnEnd += Deactivate;
            SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
        }));
    }

    public override void Deactivate()
    {
        _skillActiveOnUnit.CollidedWithUserUnit -= HandleCollisionWithUserUnit;
        CoreGameManager.Instance.OnPlayerTurnEnd -= Deactivate;
        _uniqueUnitsBumped.Clear();
        base.Deactivate();
    }

    private void HandleCollisionWithUserUnit(UnitEntity unit, Vector2 pos)
    {
        // Null units and units already in the list are skipped, so each ally is healed at most
        // once per activation.
        if (unit == null || _uniqueUnitsBumped.Contains(unit))
        {
            return;
        }

        // Heal is floored from the caster's TotHuiFu; for example 600 at a 0.15 ratio gives 90.
        var healAmt = Mathf.FloorToInt(_unitEntity.TotHuiFu * (BasePercentHeal + PercentGainPerLvl * (_skillLvl - 1)));
        unit.RecoverHealth(_unitEntity, this, healAmt);

        _uniqueUnitsBumped.Add(unit);
    }
}
