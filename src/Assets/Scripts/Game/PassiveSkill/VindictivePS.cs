/*
 * Reflects a share of incoming damage back at its source. Init subscribes to the unit's
 * BeforeTakingDamage event, which builds a passive-skill damage object aimed at the attacker's
 * nearest bound point and deals it from this unit. Init also attaches a thorns particle effect to
 * the unit. A floating toast marks the reflection at most once per turn.
 */
using UnityEngine;

public class VindictivePS : PassiveSkillBase
{	
    public float PercentageDamage;
    public float DamageGain;
    public ParticleSystem ThornsEffect;

    /// <summary>
    /// Turn number of the last toast; Init sets it to -1 so the first reflection shows one.
    /// </summary>
    private int _toastLastShownTurn;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Reflects " + (PercentageDamage + (DamageGain * (skillLvl - 1))).ToString("#0.#%") + " of all damage taken.";
    }
	
    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        _toastLastShownTurn = -1;

        unitEntity.BeforeTakingDamage += obj =>
        {
            // Damage with no originator has no one to send the reflection to. Skipping PS damage
            // stops two reflecting units from bouncing the reflected hit back and forth, because
            // the reflection itself is typed PS.
            if (obj.Originator == null || obj.DamageType == DamageType.PS)
                return;
            
            //find the point on the attacker closest to this unit
            Vector2 relativePos = obj.Originator.collider.ClosestPointOnBounds(unitEntity.transform.position); 

            //send out the damage back
            DamageObject dmgObj = unitEntity.CreateDamageObj(obj.Originator, relativePos, 0, DamageType.PS);
            // Reflects original plus additional damage, scaled by the level percentage, and never
            // less than 1. For example, PercentageDamage 0.1 and DamageGain 0.02 at level 3 give
            // 0.14, and 100 + 20 damage gives 16.8 before FloatToInt.
            dmgObj.OriginalDmg = Mathf.Max(1, ((obj.OriginalDmg + obj.AdditionalDmg) * (PercentageDamage + (DamageGain * (skillLvl - 1)))).FloatToInt());
            unitEntity.DealDamageToTargetInDmgObj(dmgObj);

            //show the toast
            if (CoreGameManager.Instance.TurnNumber > _toastLastShownTurn)
            {
                _toastLastShownTurn = CoreGameManager.Instance.TurnNumber;
                UIToastController.Instance.CreateTextToast(unitEntity.transform.position, "VINDICTIVE", SolvaraColor.GetElementColor1(unitEntity.AssignedUnitData.Elem), SolvaraColor.GetElementColor2(unitEntity.AssignedUnitData.Elem), 0.8f);
            }
        };

        GameObject go = ObjectPoolManager.InstantiateGO(ThornsEffect.gameObject, unitEntity.transform.position, Quaternion.identity);
        ParticleSystem ps = go.GetComponent<ParticleSystem>();
        // The effect's size grows with the unit radius. It is parented to the unit with a small z
        // offset, so it follows the unit.
        ps.startSize = unitEntity.Radius * 2.85f;
        ps.startColor = UIToastController.Instance.GetElementColor(unitEntity.AssignedUnitData.Elem);
        ps.transform.parent = unitEntity.transform;
        ps.transform.localPosition = new Vector3(0, 0, 0.1f);
        ps.Play();
    }
}
