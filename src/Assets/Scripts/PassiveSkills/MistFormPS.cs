/*
 * After each hit the owner takes, rolls a seeded chance to arm Mist Form. While armed, the next
 * incoming damage is set to zero before it lands and the form is used up. A turn change disarms
 * it.
 */
using UnityEngine;

public class MistFormPS : PassiveSkillBase
{
    public float PercentageChance;
    public float ChanceGain;

    private UnityRandom _random;

    private bool _isActive;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return (PercentageChance + ChanceGain * (skillLvl - 1)).ToString("#0.#%") + " chance to activate \"Mist Form\" when unit receives damage, making the unit invulnerable to the next attack in the same turn.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

        _isActive = false;

        unitEntity.BeforeTakingDamage += (DamageObject obj) =>
        {
            // Zeroing happens in BeforeTakingDamage, so the state armed by an earlier hit's
            // AfterTakingDamage protects only a later hit.
            if (_isActive)
            {
                obj.OriginalDmg = 0;
                obj.AdditionalDmg = 0;

                UIToastController.Instance.CreateTextToast(obj.WorldPos, "MIST FORM", SolvaraColor.GetElementColor1(_unitEntity.AssignedUnitData.Elem), SolvaraColor.GetElementColor2(_unitEntity.AssignedUnitData.Elem), 0.8f);
                _isActive = false;
            }
        };
        unitEntity.AfterTakingDamage += (DamageObject obj) =>
        {
            // The roll also runs after an absorbed hit, so Mist Form can arm again straight away.
            if (_random.Range(0f, 1f) < (PercentageChance + ChanceGain * (skillLvl - 1)))
            {
                _isActive = true;
            }
        };

        CoreGameManager.Instance.OnTurnChanged += () =>
        {
            _isActive = false;
        };
    }
}
