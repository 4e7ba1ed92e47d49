/*
 * Gives a CreepUnit a stat bonus on each turn its HP fraction is below the threshold. The HP check
 * runs at the end of each of its turns. The first time the check passes, a pooled EnrageEffect is
 * spawned, only once. Every passing turn reapplies the level-scaled bonus to the Modifiers stats
 * for one turn. Non-creep units get no effect.
 */
using UnityEngine;

public class EnragePS : PassiveSkillBase
{
  [BitMask(typeof(ModifierTypeEnum))]
  public ModifierTypeEnum Modifiers;
  public float PercentHpToActivate;
  public float BasePercentBonus;
  public float PercentGainPerLvl = 10;
  public EnrageEffect EnrageEffectPrefab;
  private bool _activated;
  private EnrageEffect _enrageEffect;

  public override string GetDescription(int skillLvl, bool creepVersion = false)
  {
    return ModifierTypeHelper.ToString(Modifiers) + " is increased by " + (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " when it's HP is below " + PercentHpToActivate.ToString("#0.#%") + ".";
  }

  public override void Init(UnitEntity unitEntity, int skillLvl)
  {
    base.Init(unitEntity, skillLvl);
    _activated = false;

    //preload EnrageEffect
    ObjectPoolManager.CreatePool(EnrageEffectPrefab.gameObject, 1, false);

    if (unitEntity as CreepUnit != null)
    {
      _unitEntity.AfterTurnEnds += (a) =>
      {
        // The float cast avoids integer division; for example, 30 of 100 gives 0.3, which enrages
        // under a threshold of 0.35.
        if (((float)unitEntity.CurHp / unitEntity.TotMing) < PercentHpToActivate)
        {
          if (!_activated)
          {
            var enrageEffectGO = ObjectPoolManager.InstantiateGO(EnrageEffectPrefab.gameObject);
            _enrageEffect = enrageEffectGO.GetComponent<EnrageEffect>();
            _enrageEffect.CasterUnit = _unitEntity;
            _enrageEffect.Activate();
            _activated = true;
          }

          ModifierTypeHelper.SetStatusOnTarget(unitEntity, Modifiers, unitEntity, name, BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1), 1);
        }
      };
    }
  }
}
