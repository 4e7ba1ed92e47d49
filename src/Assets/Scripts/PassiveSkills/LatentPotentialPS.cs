/*
 * Gives a creep owner a growing stat bonus once more than Duration turns have passed since Init.
 * On each later turn change, it plays a pooled aura effect, shows a toast and applies a status
 * whose size grows with the turns elapsed. Owners that are not a CreepUnit only get the aura pool
 * created and no turn hook.
 */
using UnityEngine;

public class LatentPotentialPS : PassiveSkillBase
{
    [BitMask(typeof(ModifierTypeEnum))]
    public ModifierTypeEnum Modifiers;

    public int Duration;
    public float BasePercentBonus;
    public float PercentGainPerLvl = 10;

    public UnitEntitySSAuraAnimationEffect AuraPrefab;

    private int _turnOfActivation;
    private UnitEntitySSAuraAnimationEffect _auraEffect;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "After " + Duration + " turns, this unit gains " + (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " additional " + ModifierTypeHelper.ToString(Modifiers) + " per turn.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        // Elapsed turns are counted from the turn on which the skill was initialised.
        _turnOfActivation = CoreGameManager.Instance.TurnNumber;

        // A pool of 5 aura instances is created up front so each activation can take one from
        // ObjectPoolManager.
        ObjectPoolManager.CreatePool(AuraPrefab.gameObject, 5, false);
        if ((unitEntity as CreepUnit) != null)
        {
            CoreGameManager.Instance.OnTurnChanged += HandleOnTurnChanged;
            unitEntity.OnRemoveFromGame += HandleOnDeath;
        }
    }

    private void HandleOnTurnChanged()
    {
        if (_unitEntity != null && CoreGameManager.Instance.TurnNumber - _turnOfActivation > Duration)
        {
            // Example: Init on turn 2, Duration 3 and current turn 7 give modifier 2. With 0.1
            // base and 0.1 per level at level 1, the status value is 0.2.
            int modifier = CoreGameManager.Instance.TurnNumber - _turnOfActivation - Duration;

            GameObject obj = ObjectPoolManager.InstantiateGO(AuraPrefab.gameObject);
            _auraEffect = obj.GetComponent<UnitEntitySSAuraAnimationEffect>();
            _auraEffect.CasterUnit = _unitEntity;
            _auraEffect.Activate();

            // The fixed-update controller deactivates the aura after TransferTweenDuration
            // seconds.
            CoreGameFixedUpdateController.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(UnitEntitySSAuraAnimationEffect.TransferTweenDuration, delegate
            {
                if (_auraEffect != null)
                {
                    _auraEffect.Deactivate();
                }
            }));

            UIToastController.Instance.CreateTextToast(_unitEntity.transform.position, "LATENT\nPOTENTIAL", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 1f);
            ModifierTypeHelper.SetStatusOnTarget(_unitEntity, Modifiers, _unitEntity, this.name, modifier * (BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1)), 1);
        }
    }

    private void HandleOnDeath(UnitEntity unit)
    {
        CoreGameManager.Instance.OnTurnChanged -= HandleOnTurnChanged;
        _unitEntity.OnRemoveFromGame -= HandleOnDeath;
    }
}
