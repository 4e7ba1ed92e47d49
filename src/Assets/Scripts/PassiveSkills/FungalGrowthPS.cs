/*
 * Once per turn change, rolls a seeded chance and, on success, removes the first negative status
 * found on the owning unit and heals it by a level-scaled share of TotHuiFu. Init seeds the roll
 * and subscribes to the global turn event. Removal from the game unsubscribes both handlers.
 */
using UnityEngine;

public class FungalGrowthPS : PassiveSkillBase
{
    public float PercentChanceToAbsorb;
    public float PercentToHeal;
    public float PercentGainInHeal;

    private UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return PercentChanceToAbsorb.ToString("#0.#%") + " chance for this unit to absorb a negative status effect on itself and heal for " + (PercentToHeal + PercentGainInHeal * (skillLvl - 1)).ToString("#0.#%") + " of its REC.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        // Seeding with the unit index plus the setup seed makes each unit's roll sequence repeat
        // for the same game setup.
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

        CoreGameManager.Instance.OnTurnChanged += HandleOnTurnChanged;
        unitEntity.OnRemoveFromGame += HandleOnDeath;
    }

    private void HandleOnTurnChanged()
    {
        if (_random.Range(0.0f, 1.0f) < PercentChanceToAbsorb)
        {
            for (int i = 0; i < _unitEntity.StatusControl.Statuses.Count; i++)
            {
                if (_unitEntity.StatusControl.Statuses[i].BuffType == StatusData.BuffTypeEnum.Negative)
                {
                    Vector3 pos = _unitEntity.transform.position;
                    // The toast offset uses the unseeded UnityEngine.Random, so it does not
                    // advance the seeded skill roll.
                    pos.x += Random.Range(-60f, 60f);
                    pos.y += Random.Range(-60f, 60f);
                    UIToastController.Instance.CreateTextToast(pos, "-" + _unitEntity.StatusControl.Statuses[i].ShortForm, SolvaraColor.Green, SolvaraColor.Green, 0.8f);

                    _unitEntity.StatusControl.Remove(_unitEntity.StatusControl.Statuses[i]);

                    // Example: PercentToHeal 0.2 and PercentGainInHeal 0.05 at level 3 give 0.3,
                    // so with TotHuiFu 150 the heal is 45.
                    int heal = Mathf.RoundToInt(_unitEntity.TotHuiFu * (PercentToHeal + PercentGainInHeal * (_skillLvl - 1)));
                    _unitEntity.RecoverHealth(_unitEntity, this, heal);
                    // Returning after the first match means at most one status is absorbed and
                    // healed per turn change.
                    return;
                }
            }


        }
    }

    private void HandleOnDeath(UnitEntity unit)
    {
        CoreGameManager.Instance.OnTurnChanged -= HandleOnTurnChanged;
        _unitEntity.OnRemoveFromGame -= HandleOnDeath;
    }

}
