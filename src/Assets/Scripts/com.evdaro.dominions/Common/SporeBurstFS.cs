/*
 * Reuses BlazingBurstFS behaviour and changes only the description text.
 */
using UnityEngine;

public class SporeBurstFS : BlazingBurstFS
{
    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // The per-enemy total multiplies hits per shot by the level-adjusted percent, not by the
        // shot count: 3 hits at 0.5 show "150%".
        return "Releases " + NumberOfShots + (NumberOfShots > 1? " spores": " spore") + 
            " into the surrounding air, dealing "
           + (NumberOfHitsPerShot * (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") + " of this unit's ATK in damage to each enemy."
           + (ActivateOtherFS ? " Teammates in the radius have their support skills triggered." : string.Empty);
    }
}
