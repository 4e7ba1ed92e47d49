/*
 * Damages the affected unit at each turn start by a percentage of its health pool, then counts
 * down the duration. UpdateTurnStart builds a DamageObject with the stored element and no
 * originator and passes it to the unit's TakeDamage.
 */
using UnityEngine;

public class PoisonStatus : StatusData
{
    public ElementEnum OriginatorElem;
    /// <summary>
    /// Percent of the pool lost per turn; with 5 and a pool of 1000 the damage is 50.
    /// </summary>
    public int DamagePercent = 5;

    public override string Description { get { return DamagePercent + "% of this unit's maximum Health will be lost each turn."; } }
    public override string ShortForm { get { return "POI"; } }
    public override BuffTypeEnum BuffType { get { return BuffTypeEnum.Negative; } }

    public override void CleanUp()
    {
        base.CleanUp();
    }

    public override void UpdateTurnStart()
    {
        if (!AffectedUnit)
        {
            return;
        }

        DamageObject damageObject = new DamageObject();
        damageObject.WorldPos = AffectedUnit.transform.position;
        damageObject.Originator = null;
        damageObject.Target = AffectedUnit;
        damageObject.Element = new ElementEnum?(OriginatorElem);
                
        // WanJiaQiu units use UMing as the base; every other unit uses TotMing.
        WanJiaQiu wanJiaQiu = AffectedUnit as WanJiaQiu;
        if (wanJiaQiu != null)
        {
            damageObject.OriginalDmg = Utility.FloatToInt(AffectedUnit.UMing * (DamagePercent / 100.0f));
        }
        else
        {
            damageObject.OriginalDmg = Utility.FloatToInt(AffectedUnit.TotMing * (DamagePercent / 100.0f));
        }
        damageObject.AdditionalDmg = 0;

        AffectedUnit.TakeDamage(damageObject);

        // Duration ticks at turn start, after the damage, not at turn end.
        base.UpdateDuration();
    }
}
