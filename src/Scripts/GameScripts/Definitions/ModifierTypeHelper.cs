/*
 * Static helpers for the ModifierTypeEnum flag set, which selects the unit stats ATK, DEF, SPD,
 * REC and HP. Contains and Count read the flags, ToString turns them into a readable list, and
 * CalculateDamageBasedOnModifier picks one stat of a unit to scale. The three SetStatusOnTarget
 * variants walk the same five flags in a fixed order. For each flag present they either add a new
 * boost status to the target's StatusControl or refresh the one found under the same name and
 * originator. RemoveStatusOnTarget drops those statuses again. A speed change on a creep also
 * calls IncreaseAtkCd with an index into the creep's FSSkills.
 */
using System.Text;
using UnityEngine;

public static class ModifierTypeHelper
{
    /// <summary>
    /// OR test: true as soon as any flag in orTypes shares a bit with types, and false when orTypes
    /// is empty. Example: types ATK|SPD checked against DEF, SPD matches on SPD and returns true.
    /// </summary>
    public static bool Contains(ModifierTypeEnum types, params ModifierTypeEnum[] orTypes)
    {
        for (var i = 0; i < orTypes.Length; ++i)
        {
            if ((types & orTypes[i]) > 0)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Counts the set bits of the flag value by removing its highest set bit on each pass. Example:
    /// 13 (binary 1101) loses 8, then 4, then 1, giving 3. Zero or a negative value yields 0.
    /// </summary>
    public static int Count(ModifierTypeEnum type)
    {
        var value = (int) type;
        var ret = 0;
        while (value > 0)
        {
            ++ret;
            // The empty loop body is intended: the loop only climbs bit up to the largest power of
            // two not above value.
            var bit = 1;
            for (; bit * 2 <= value; bit *= 2)
            {
            }

            value -= bit;
        }

        return ret;
    }

    /// <summary>
    /// Lists the set stats in the fixed order ATK, DEF, SPD, REC, Max. HP, joined by commas with '
    /// and ' before the last name. Count supplies the total, so each entry can tell whether it is
    /// second-to-last. Example: ATK|SPD|HP has count 3. ATK at index 1 gets ', ' and SPD at index 2
    /// gets ' and ', giving 'ATK, SPD and Max. HP'. No flags give an empty string.
    /// </summary>
    public static string ToString(ModifierTypeEnum types)
    {
        var builder = new StringBuilder(64);
        var count = Count(types);
        var countIndex = 0;

        if (Contains(types, ModifierTypeEnum.ATK))
        {
            ++countIndex;
            builder.Append("ATK");
            // Below count-1, two or more names still follow, so a comma is added. At exactly
            // count-1 one name follows, so ' and ' is added. The last name gets nothing.
            if (countIndex < count - 1)
                builder.Append(", ");
            else if (countIndex < count)
                builder.Append(" and ");
        }

        if (Contains(types, ModifierTypeEnum.DEF))
        {
            ++countIndex;
            builder.Append("DEF");
            if (countIndex < count - 1)
                builder.Append(", ");
            else if (countIndex < count)
                builder.Append(" and ");
        }

        if (Contains(types, ModifierTypeEnum.SPD))
        {
            ++countIndex;
            builder.Append("SPD");
            if (countIndex < count - 1)
                builder.Append(", ");
            else if (countIndex < count)
                builder.Append(" and ");
        }

        if (Contains(types, ModifierTypeEnum.REC))
        {
            ++countIndex;
            builder.Append("REC");
            if (countIndex < count - 1)
                builder.Append(", ");
            else if (countIndex < count)
                builder.Append(" and ");
        }

        // HP is always the last possible entry, so it never takes a separator and does not need to
        // advance countIndex.
        if (Contains(types, ModifierTypeEnum.HP))
        {
            builder.Append("Max. HP");
        }

        return builder.ToString();
    }

    /// <summary>
    /// Returns floor(percentOfUnitStat × stat) for the given unit, using only the first matching
    /// flag in the order ATK, SPD, REC, HP. DEF has no branch, so DEF alone or no flags fall
    /// through to the attack stat. Example: ATK|HP with 0.5 and TotGongJi 1234 gives 617.
    /// Mathf.FloorToInt rounds down, so -0.5 × 5 gives -3, not -2.
    /// </summary>
    public static int CalculateDamageBasedOnModifier(ModifierTypeEnum types, float percentOfUnitStat, UnitEntity unit)
    {
        if (Contains(types, ModifierTypeEnum.ATK))
        {
            return Mathf.FloorToInt(percentOfUnitStat * unit.TotGongJi);
        }

        if (Contains(types, ModifierTypeEnum.SPD))
        {
            return Mathf.FloorToInt(percentOfUnitStat * unit.TotSuDu);
        }

        if (Contains(types, ModifierTypeEnum.REC))
        {
            return Mathf.FloorToInt(percentOfUnitStat * unit.TotHuiFu);
        }

        if (Contains(types, ModifierTypeEnum.HP))
        {
            return Mathf.FloorToInt(percentOfUnitStat * unit.TotMing);
        }

        return Mathf.FloorToInt(percentOfUnitStat * unit.TotGongJi);
    }

    /// <summary>
    /// Applies percentage-based boosts, with one status per type found by name and originator. When
    /// none exists, or Utility.HasSameSign reports that the stored multiplier and the new
    /// percentage differ, a fresh status is built and passed to StatusControl.Add, and the one
    /// already found is left untouched. Otherwise the existing status takes the new value through
    /// ResetValue, and both Duration and Remaining restart at TurnDuration, so reapplying refreshes
    /// the status instead of stacking it. A null target does nothing. originator is dereferenced
    /// when a creep receives SPD.
    /// </summary>
    public static void SetStatusOnTarget(UnitEntity target, ModifierTypeEnum modifiers, UnitEntity originator, string name, float percentage, int TurnDuration)
    {
        if (target == null)
            return;

        if (Contains(modifiers, ModifierTypeEnum.ATK))
        {
            AttackBoostStatus atkStatus = target.StatusControl.Find<AttackBoostStatus>(name, originator);
            // On a sign mismatch a second status is added, so a buff and a debuff from the same
            // source under the same name stay apart instead of one overwriting the other.
            if (atkStatus == null || !Utility.HasSameSign(atkStatus.AddedATKMult, percentage))
            {
                atkStatus = new AttackBoostStatus();
                atkStatus.Name = name;
                atkStatus.AddedATKMult = percentage;
                atkStatus.Duration = TurnDuration;
                target.StatusControl.Add(atkStatus, originator);
            }
            else
            {
                // Remaining is reset together with Duration, so the refreshed status lasts a full
                // TurnDuration from this call.
                atkStatus.ResetValue(percentage);
                atkStatus.Duration = TurnDuration;
                atkStatus.Remaining = TurnDuration;
            }
        }

        if (Contains(modifiers, ModifierTypeEnum.DEF))
        {
            DefenseBoostStatus defStatus = target.StatusControl.Find<DefenseBoostStatus>(name, originator);
            if (defStatus == null || !Utility.HasSameSign(defStatus.AddedDmgReductionMult, percentage))
            {
                defStatus = new DefenseBoostStatus();
                defStatus.Name = name;
                defStatus.AddedDmgReductionMult = percentage;
                defStatus.Duration = TurnDuration;
                target.StatusControl.Add(defStatus, originator);
            }
            else
            {
                defStatus.ResetValue(percentage);
                defStatus.Duration = TurnDuration;
                defStatus.Remaining = TurnDuration;
            }
        }

        if (Contains(modifiers, ModifierTypeEnum.SPD))
        {
            SpeedBoostStatus speedStatus = target.StatusControl.Find<SpeedBoostStatus>(name, originator);
            if (speedStatus == null || !Utility.HasSameSign(speedStatus.AddedSPDMult, percentage))
            {
                speedStatus = new SpeedBoostStatus();
                speedStatus.Name = name;
                speedStatus.AddedSPDMult = percentage;
                speedStatus.Duration = TurnDuration;
                target.StatusControl.Add(speedStatus, originator);
            }
            else
            {
                speedStatus.ResetValue(percentage);
                speedStatus.Duration = TurnDuration;
                speedStatus.Remaining = TurnDuration;
            }

            // On a creep, a speed change also moves an attack cooldown. A positive percentage
            // passes -1, while zero or a negative value passes +1. The test uses the implicit bool
            // conversion, which is false when target is not a CreepUnit. The skill index is built
            // from the seed, both unit indices and the turn number, with no random call. Example:
            // seed 10, originator 2, creep 5 and turn 3 sum to 20, and with 3 FSSkills the index
            // is 20 % 3 = 2. Mathf.Abs keeps the index non-negative. An empty FSSkills throws on
            // the modulo.
            var creep = target as CreepUnit;
            if (creep)
            {
                creep.IncreaseAtkCd((percentage > 0) ? -1 : 1,
                    Mathf.Abs(CoreGameManager.Setup.RandomSeed + originator.UnitIdx + creep.UnitIdx + SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber) %
                    creep.FSSkills.Length);
            }
        }

        if (Contains(modifiers, ModifierTypeEnum.REC))
        {
            RecoveryBoostStatus recStatus = target.StatusControl.Find<RecoveryBoostStatus>(name, originator);
            if (recStatus == null || !Utility.HasSameSign(recStatus.AddedRECMult, percentage))
            {
                recStatus = new RecoveryBoostStatus();
                recStatus.Name = name;
                recStatus.AddedRECMult = percentage;
                recStatus.Duration = TurnDuration;
                target.StatusControl.Add(recStatus, originator);
            }
            else
            {
                recStatus.ResetValue(percentage);
                recStatus.Duration = TurnDuration;
                recStatus.Remaining = TurnDuration;
            }
        }

        if (Contains(modifiers, ModifierTypeEnum.HP))
        {
            HPBoostStatus hpStatus = target.StatusControl.Find<HPBoostStatus>(name, originator);
            if (hpStatus == null || !Utility.HasSameSign(hpStatus.AddedHPMult, percentage))
            {
                hpStatus = new HPBoostStatus();

                hpStatus.Name = name;
                hpStatus.AddedHPMult = percentage;
                hpStatus.Duration = TurnDuration;
                target.StatusControl.Add(hpStatus, originator);
            }
            else
            {
                hpStatus.ResetValue(percentage);
                hpStatus.Duration = TurnDuration;
                hpStatus.Remaining = TurnDuration;
            }
        }
    }

    /// <summary>
    /// Same flow as the float overload, but it uses flat amounts and writes AddedATK,
    /// AddedDmgReduction, AddedSPD, AddedREC and AddedHP instead of the multipliers. The sign check
    /// therefore compares against the flat value already stored on a matching status.
    /// </summary>
    public static void SetStatusOnTarget(UnitEntity target, ModifierTypeEnum modifiers, UnitEntity originator, string name, int amount, int TurnDuration)
    {
        if (target == null)
            return;

        if (Contains(modifiers, ModifierTypeEnum.ATK))
        {
            AttackBoostStatus atkStatus = target.StatusControl.Find<AttackBoostStatus>(name, originator);
            if (atkStatus == null || !Utility.HasSameSign(atkStatus.AddedATK, amount))
            {
                atkStatus = new AttackBoostStatus();
                atkStatus.Name = name;
                atkStatus.AddedATK = amount;
                atkStatus.Duration = TurnDuration;
                target.StatusControl.Add(atkStatus, originator);
            }
            else
            {
                atkStatus.ResetValue(amount);
                atkStatus.Duration = TurnDuration;
                atkStatus.Remaining = TurnDuration;
            }
        }

        if (Contains(modifiers, ModifierTypeEnum.DEF))
        {
            DefenseBoostStatus defStatus = target.StatusControl.Find<DefenseBoostStatus>(name, originator);
            if (defStatus == null || !Utility.HasSameSign(defStatus.AddedDmgReduction, amount))
            {
                defStatus = new DefenseBoostStatus();
                defStatus.Name = name;
                defStatus.AddedDmgReduction = amount;
                defStatus.Duration = TurnDuration;
                target.StatusControl.Add(defStatus, originator);
            }
            else
            {
                defStatus.ResetValue(amount);
                defStatus.Duration = TurnDuration;
                defStatus.Remaining = TurnDuration;
            }
        }

        if (Contains(modifiers, ModifierTypeEnum.SPD))
        {
            SpeedBoostStatus speedStatus = target.StatusControl.Find<SpeedBoostStatus>(name, originator);
            if (speedStatus == null || !Utility.HasSameSign(speedStatus.AddedSPD, amount))
            {
                speedStatus = new SpeedBoostStatus();
                speedStatus.Name = name;
                speedStatus.AddedSPD = amount;
                speedStatus.Duration = TurnDuration;
                target.StatusControl.Add(speedStatus, originator);
            }
            else
            {
                speedStatus.ResetValue(amount);
                speedStatus.Duration = TurnDuration;
                speedStatus.Remaining = TurnDuration;
            }

            // The same cooldown shift as in the float overload, with the direction taken from the
            // sign of amount.
            var creep = target as CreepUnit;
            if (creep)
            {
                creep.IncreaseAtkCd((amount > 0) ? -1 : 1,
                    (CoreGameManager.Setup.RandomSeed + originator.UnitIdx + creep.UnitIdx + SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber) %
                    creep.FSSkills.Length);
            }
        }

        if (Contains(modifiers, ModifierTypeEnum.REC))
        {
            RecoveryBoostStatus recStatus = target.StatusControl.Find<RecoveryBoostStatus>(name, originator);
            if (recStatus == null || !Utility.HasSameSign(recStatus.AddedREC, amount))
            {
                recStatus = new RecoveryBoostStatus();
                recStatus.Name = name;
                recStatus.AddedREC = amount;
                recStatus.Duration = TurnDuration;
                target.StatusControl.Add(recStatus, originator);
            }
            else
            {
                recStatus.ResetValue(amount);
                recStatus.Duration = TurnDuration;
                recStatus.Remaining = TurnDuration;
            }
        }

        if (Contains(modifiers, ModifierTypeEnum.HP))
        {
            HPBoostStatus hpStatus = target.StatusControl.Find<HPBoostStatus>(name, originator);
            if (hpStatus == null || !Utility.HasSameSign(hpStatus.AddedHP, amount))
            {
                hpStatus = new HPBoostStatus();

                hpStatus.Name = name;
                hpStatus.AddedHP = amount;
                hpStatus.Duration = TurnDuration;
                target.StatusControl.Add(hpStatus, originator);
            }
            else
            {
                hpStatus.ResetValue(amount);
                hpStatus.Duration = TurnDuration;
                hpStatus.Remaining = TurnDuration;
            }
        }
    }

    /// <summary>
    /// Works like the flat overload, but derives each amount from the caster's totals:
    /// floor(percent × originator stat) for ATK, SPD, REC and HP, which is then applied to the
    /// target. Example: percent 0.2 with an originator TotGongJi of 1500 adds 300 ATK to the
    /// target. DEF uses no caster stat and stores percent as a damage-reduction multiplier, as the
    /// float overload does. originator must be non-null whenever any flag other than DEF is set.
    /// </summary>
    public static void SetStatusOnTargetUsingCasterStats(UnitEntity target, ModifierTypeEnum modifiers, UnitEntity originator, string name, float percent, int TurnDuration)
    {
        if (target == null)
            return;

        if (Contains(modifiers, ModifierTypeEnum.ATK))
        {
            AttackBoostStatus atkStatus = target.StatusControl.Find<AttackBoostStatus>(name, originator);
            // The amount is computed before the sign check, so both the comparison and ResetValue
            // see the flat value rather than the raw percent.
            var amount = Mathf.FloorToInt(percent * originator.TotGongJi);
            if (atkStatus == null || !Utility.HasSameSign(atkStatus.AddedATK, amount))
            {
                atkStatus = new AttackBoostStatus();
                atkStatus.Name = name;
                atkStatus.AddedATK = amount;
                atkStatus.Duration = TurnDuration;
                target.StatusControl.Add(atkStatus, originator);
            }
            else
            {
                atkStatus.ResetValue(amount);
                atkStatus.Duration = TurnDuration;
                atkStatus.Remaining = TurnDuration;
            }
        }

        if (Contains(modifiers, ModifierTypeEnum.DEF))
        {
            DefenseBoostStatus defStatus = target.StatusControl.Find<DefenseBoostStatus>(name, originator);
            if (defStatus == null || !Utility.HasSameSign(defStatus.AddedDmgReductionMult, percent))
            {
                defStatus = new DefenseBoostStatus();
                defStatus.Name = name;
                defStatus.AddedDmgReductionMult = percent;
                defStatus.Duration = TurnDuration;
                target.StatusControl.Add(defStatus, originator);
            }
            else
            {
                defStatus.ResetValue(percent);
                defStatus.Duration = TurnDuration;
                defStatus.Remaining = TurnDuration;
            }
        }

        if (Contains(modifiers, ModifierTypeEnum.SPD))
        {
            SpeedBoostStatus speedStatus = target.StatusControl.Find<SpeedBoostStatus>(name, originator);
            var amount = Mathf.FloorToInt(percent * originator.TotSuDu);
            if (speedStatus == null || !Utility.HasSameSign(speedStatus.AddedSPD, amount))
            {
                speedStatus = new SpeedBoostStatus();
                speedStatus.Name = name;
                speedStatus.AddedSPD = amount;
                speedStatus.Duration = TurnDuration;
                target.StatusControl.Add(speedStatus, originator);
            }
            else
            {
                speedStatus.ResetValue(amount);
                speedStatus.Duration = TurnDuration;
                speedStatus.Remaining = TurnDuration;
            }

            // The direction follows the floored amount, so a small percent that floors to 0 counts
            // as non-positive. Example: percent 0.001 with TotSuDu 500 gives floor(0.5) = 0 and
            // passes +1.
            var creep = target as CreepUnit;
            if (creep)
            {
                creep.IncreaseAtkCd((amount > 0) ? -1 : 1,
                    (CoreGameManager.Setup.RandomSeed + originator.UnitIdx + creep.UnitIdx + SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber) %
                    creep.FSSkills.Length);
            }
        }

        if (Contains(modifiers, ModifierTypeEnum.REC))
        {
            RecoveryBoostStatus recStatus = target.StatusControl.Find<RecoveryBoostStatus>(name, originator);
            var amount = Mathf.FloorToInt(percent * originator.TotHuiFu);
            if (recStatus == null || !Utility.HasSameSign(recStatus.AddedREC, amount))
            {
                recStatus = new RecoveryBoostStatus();
                recStatus.Name = name;
                recStatus.AddedREC = amount;
                recStatus.Duration = TurnDuration;
                target.StatusControl.Add(recStatus, originator);
            }
            else
            {
                recStatus.ResetValue(amount);
                recStatus.Duration = TurnDuration;
                recStatus.Remaining = TurnDuration;
            }
        }

        if (Contains(modifiers, ModifierTypeEnum.HP))
        {
            HPBoostStatus hpStatus = target.StatusControl.Find<HPBoostStatus>(name, originator);
            var amount = Mathf.FloorToInt(percent * originator.TotMing);
            if (hpStatus == null || !Utility.HasSameSign(hpStatus.AddedHP, amount))
            {
                hpStatus = new HPBoostStatus();

                hpStatus.Name = name;
                hpStatus.AddedHP = amount;
                hpStatus.Duration = TurnDuration;
                target.StatusControl.Add(hpStatus, originator);
            }
            else
            {
                hpStatus.ResetValue(amount);
                hpStatus.Duration = TurnDuration;
                hpStatus.Remaining = TurnDuration;
            }
        }
    }

    /// <summary>
    /// For each flag present, removes the status of that type that Find returns for name and
    /// originator. A missing status or a null target is skipped.
    /// </summary>
    public static void RemoveStatusOnTarget(UnitEntity target, ModifierTypeEnum modifiers, UnitEntity originator, string name)
    {
        if (target == null)
            return;

        if (Contains(modifiers, ModifierTypeEnum.ATK))
        {
            AttackBoostStatus atkStatus = target.StatusControl.Find<AttackBoostStatus>(name, originator);
            if (atkStatus != null)
            {
                // Both counters are zeroed before removal, so the removed object reports no turns
                // left to anything that still references it.
                atkStatus.Duration = 0;
                atkStatus.Remaining = 0;
                target.StatusControl.Remove(atkStatus);
            }
        }

        if (Contains(modifiers, ModifierTypeEnum.DEF))
        {
            DefenseBoostStatus defStatus = target.StatusControl.Find<DefenseBoostStatus>(name, originator);
            if (defStatus != null)
            {
                defStatus.Duration = 0;
                defStatus.Remaining = 0;
                target.StatusControl.Remove(defStatus);
            }
        }

        if (Contains(modifiers, ModifierTypeEnum.SPD))
        {
            SpeedBoostStatus speedStatus = target.StatusControl.Find<SpeedBoostStatus>(name, originator);
            if (speedStatus != null)
            {
                speedStatus.Duration = 0;
                speedStatus.Remaining = 0;
                target.StatusControl.Remove(speedStatus);
            }
        }

        if (Contains(modifiers, ModifierTypeEnum.REC))
        {
            RecoveryBoostStatus recStatus = target.StatusControl.Find<RecoveryBoostStatus>(name, originator);
            if (recStatus != null)
            {
                recStatus.Duration = 0;
                recStatus.Remaining = 0;
                target.StatusControl.Remove(recStatus);
            }
        }

        if (Contains(modifiers, ModifierTypeEnum.HP))
        {
            HPBoostStatus hpStatus = target.StatusControl.Find<HPBoostStatus>(name, originator);
            if (hpStatus != null)
            {
                hpStatus.Duration = 0;
                hpStatus.Remaining = 0;
                target.StatusControl.Remove(hpStatus);
            }
        }
    }
}
