/*
 * Grants damage immunity for the rest of the turn when a hit carries a unit from above a
 * level-scaled HP fraction to below it, up to TimesPerStage activations. For a WanJiaQiu owner,
 * every unit on its team is watched and all of them get the immunity stack. For other owners, only
 * the owner is watched and protected. AfterTakingDamage handlers raise DmgImmuneStack and set
 * _isIronWillOn, and AfterTurnEnds handlers lower the stack again, so each increment must stay
 * paired with its decrement.
 */
using UnityEngine;

public class IronWillPS : PassiveSkillBase
{
    public int TimesPerStage = 1;
    public float PercentageToActivate;
    public float PercentGain;

    /// <summary>
    /// While set, blocks a second activation, so the stack is raised at most once before the turn
    /// ends.
    /// </summary>
    private bool _isIronWillOn;
    private int _timesActivated;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "If your health falls below " + (PercentageToActivate - PercentGain * (skillLvl - 1)).ToString("#0.#%") + ", you gain invulnerability for the rest of the turn. (" + TimesPerStage + " times per stage)";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        // The threshold falls with level: PercentageToActivate 0.3 and PercentGain 0.05 at level 3
        // give 0.2.
        float percentActivate = PercentageToActivate - PercentGain * (skillLvl - 1);


        WanJiaQiu wanjiaqiu = unitEntity as WanJiaQiu;
        if (wanjiaqiu)
        {

            UnitEntity[] userUnits = CoreGameManager.Instance.GetUnitsFromTeam(unitEntity.TeamIndex);

            for (int i = 0; i < userUnits.Length; i++)
            {
                if (userUnits[i] == null)
                {
                    continue;
                }

                // Copying i into unitIdx gives each lambda its own index, because a for-loop
                // variable is shared by all closures that capture it.
                int unitIdx = i;
                userUnits[i].AfterTakingDamage += (DamageObject obj) =>
                {
                    // Fires only on the hit that crosses the threshold: HP after the hit is below
                    // it, HP plus this hit's OriginalDmg and AdditionalDmg was above it, and the
                    // unit is still alive. Example: TotMing 1000, threshold 0.2, and CurHp 150
                    // after a 100-damage hit give 0.15 < 0.2 and 0.25 > 0.2.
                    if ((float)userUnits[unitIdx].CurHp / (float)userUnits[unitIdx].TotMing < percentActivate
                        && (float)(userUnits[unitIdx].CurHp + obj.OriginalDmg + obj.AdditionalDmg) / (float)userUnits[unitIdx].TotMing > percentActivate
                        && userUnits[unitIdx].CurHp > 0
                        && !_isIronWillOn
                        && _timesActivated < TimesPerStage)
                    {
                        _isIronWillOn = true;
                        _timesActivated++;
                        for (int j = 0; j < userUnits.Length; j++)
                        {
                            if (userUnits[j] == null)
                            {
                                continue;
                            }
                            // Each non-null teammate gets one stack, matching the one decrement
                            // per teammate at turn end.
                            userUnits[j].StatusControl.Parameters.DmgImmuneStack++;
                        }
                        UIToastController.Instance.CreateTextToast(unitEntity.transform.position, "IRON WILL", SolvaraColor.GetElementColor1(unitEntity.AssignedUnitData.Elem), SolvaraColor.GetElementColor2(unitEntity.AssignedUnitData.Elem), 0.75f);
                    }
                };

                userUnits[i].AfterTurnEnds += (UnitEntity obj) =>
                {
                    // Every teammate registers this handler, but the first call clears the flag,
                    // so the team-wide decrement runs once per activation.
                    if (_isIronWillOn)
                    {
                        _isIronWillOn = false;
                        for (int j = 0; j < userUnits.Length; j++)
                        {
                            if (userUnits[j] == null)
                            {
                                continue;
                            }
                            userUnits[j].StatusControl.Parameters.DmgImmuneStack--;
                        }
                    }
                };
            }

        }
        else
        {

            unitEntity.AfterTakingDamage += (DamageObject obj) =>
            {
                if ((float)unitEntity.CurHp / (float)unitEntity.TotMing < percentActivate
                    && (float)(unitEntity.CurHp + obj.OriginalDmg + obj.AdditionalDmg) / (float)unitEntity.TotMing > percentActivate
                    && unitEntity.CurHp > 0
                    && !_isIronWillOn
                    && _timesActivated < TimesPerStage)
                {
                    _isIronWillOn = true;
                    _timesActivated++;

                    unitEntity.StatusControl.Parameters.DmgImmuneStack++;
                    UIToastController.Instance.CreateTextToast(unitEntity.transform.position, "IRON WILL", SolvaraColor.GetElementColor1(unitEntity.AssignedUnitData.Elem), SolvaraColor.GetElementColor2(unitEntity.AssignedUnitData.Elem), 0.75f);
                }
            };

            unitEntity.AfterTurnEnds += (UnitEntity obj) =>
            {
                if (_isIronWillOn)
                {
                    _isIronWillOn = false;
                    unitEntity.StatusControl.Parameters.DmgImmuneStack--;
                }
            };
        }
    }
}
