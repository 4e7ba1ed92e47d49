/*
 * For creep owners, checks the HP ratio before each incoming hit. Below the threshold it cancels
 * the hit, marks the skill active and makes the creep escape. Other owners return before any
 * handler is attached.
 */
using UnityEngine;
using System.Collections;

public class CreepRetreatPS: PassiveSkillBase
{
    private bool _active;
    public override bool IsActive
    {
        get { return _active; }
    }
    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Retreats when HP is low.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        if (unitEntity as CreepUnit == null) return;

        // The threshold drops by 0.05 per level: 0.5 at level 1 and 0.4 at level 3, reaching 0 at
        // level 11.
        float percentToRetreat = 0.5f - (_skillLvl - 1) * 0.05f;

        unitEntity.BeforeTakingDamage += ((obj) =>
        {
            // The ratio is measured before this hit lands, so the hit that drops HP below the line
            // still does damage and the next one is cancelled.
            if ((unitEntity.CurHp / (float)unitEntity.TotMing) < percentToRetreat)
            {
                obj.OriginalDmg = 0;
                obj.AdditionalDmg = 0;
                // Stays true once set, as nothing in this class clears it.
                _active = true;

                CreepUnit creep = unitEntity as CreepUnit;
                if (creep)
                {
                    creep.Escape();
                }
            }
        });
    }

    private IEnumerator WaitForEscapeFixedCoroutine()
    {
        
        CreepUnit creep = _unitEntity as CreepUnit;
        bool isReady = false;
        while (!isReady)
        {
            yield return null;
            if (creep == null) break;
            for (int i = 0; i < creep.FSSkills.Length; i++)
            {
                if (creep.FSSkills[i] == this) continue;

                if (creep.FSSkills[i].IsActive)
                {
                    break;
                }
                else if (i == creep.FSSkills.Length - 1)
                {
                    isReady = true;
                }
            }
        }

        if (creep != null)
        {
            creep.Escape();
        }
    }
}
