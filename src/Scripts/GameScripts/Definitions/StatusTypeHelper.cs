/*
 * Static helpers for the StatusTypeEnum ailment flags Bleed, Poison, Stun and Fester. They test
 * flags, match a status object's runtime type against the flags, count set bits, build a readable
 * list, and apply the ailments to a target. SetStatusOnTarget follows the same find-or-add pattern
 * as the modifier helpers but carries no value, only a turn count.
 */
using System.Text;
using UnityEngine;

public static class StatusTypeHelper
{
    /// <summary>
    /// OR test: true when any of orTypes shares a bit with types, and false when orTypes is empty.
    /// </summary>
    public static bool Contains(StatusTypeEnum types, params StatusTypeEnum[] orTypes)
    {
        for (var i = 0; i < orTypes.Length; ++i)
        {
            if ((types & orTypes[i]) > 0)
                return true;
        }

        return false;
    }

    /// <summary>
    /// True when the status object's runtime class is one of the ailments selected in types. For
    /// example, a PoisonStatus matches Bleed|Poison but not Stun alone.
    /// </summary>
    public static bool Contains(StatusData status, StatusTypeEnum types)
    {
        if ((Contains(types, StatusTypeEnum.Bleed) && status is BleedStatus) ||
            (Contains(types, StatusTypeEnum.Poison) && status is PoisonStatus) ||
            (Contains(types, StatusTypeEnum.Stun) && status is StunStatus) ||
            (Contains(types, StatusTypeEnum.Fester) && status is FesterStatus))
        {
            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// Counts set bits by stripping the highest one on each pass, so a value with two ailment flags
    /// gives 2.
    /// </summary>
    public static int Count(StatusTypeEnum type)
    {
        var value = (int) type;
        var ret = 0;
        while (value > 0)
        {
            ++ret;
            var bit = 1;
            for (; bit * 2 <= value; bit *= 2)
            {
            }

            value -= bit;
        }

        return ret;
    }

    /// <summary>
    /// Quotes each ailment and lists them in the order Bleed, Poison, Fester, Stun, with ' and '
    /// before the last. For example, Bleed|Stun gives 'Bleed' and 'Stun'. Stun always comes last,
    /// so it takes no separator.
    /// </summary>
    public static string ToString(StatusTypeEnum types)
    {
        var builder = new StringBuilder(64);
        var count = Count(types);
        var countIndex = 0;

        if (Contains(types, StatusTypeEnum.Bleed))
        {
            ++countIndex;
            builder.Append("'Bleed'");
            if (countIndex < count - 1)
                builder.Append(", ");
            else if (countIndex < count)
                builder.Append(" and ");
        }

        if (Contains(types, StatusTypeEnum.Poison))
        {
            ++countIndex;
            builder.Append("'Poison'");
            if (countIndex < count - 1)
                builder.Append(", ");
            else if (countIndex < count)
                builder.Append(" and ");
        }

        if (Contains(types, StatusTypeEnum.Fester))
        {
            ++countIndex;
            builder.Append("'Fester'");
            if (countIndex < count - 1)
                builder.Append(", ");
            else if (countIndex < count)
                builder.Append(" and ");
        }

        if (Contains(types, StatusTypeEnum.Stun))
        {
            builder.Append("'Stun'");
        }

        return builder.ToString();
    }
    /// <summary>
    /// For each ailment in modifiers, adds a new status when the target has none under this name
    /// from this originator. Otherwise it only restarts Duration and Remaining at TurnDuration, so
    /// reapplying extends the status rather than stacking it. A null target is ignored.
    /// </summary>
    public static void SetStatusOnTarget(UnitEntity target, StatusTypeEnum modifiers, UnitEntity originator, string name, int TurnDuration)
    {
        if (target == null)
            return;

        if (Contains(modifiers, StatusTypeEnum.Bleed))
        {
            BleedStatus bleedStatus = target.StatusControl.Find<BleedStatus>(name, originator);
            if (bleedStatus == null)
            {
                bleedStatus = new BleedStatus();

                bleedStatus.Name = name;
                bleedStatus.Duration = TurnDuration;
                target.StatusControl.Add(bleedStatus, originator);
            }
            else
            {
                bleedStatus.Duration = TurnDuration;
                bleedStatus.Remaining = TurnDuration;
            }
        }

        if (Contains(modifiers, StatusTypeEnum.Poison))
        {
            PoisonStatus poisonStatus = target.StatusControl.Find<PoisonStatus>(name, originator);
            if (poisonStatus == null)
            {
                poisonStatus = new PoisonStatus();

                poisonStatus.Name = name;
                poisonStatus.Duration = TurnDuration;
                target.StatusControl.Add(poisonStatus, originator);
            }
            else
            {
                poisonStatus.Duration = TurnDuration;
                poisonStatus.Remaining = TurnDuration;
            }
        }

        if (Contains(modifiers, StatusTypeEnum.Stun))
        {
            StunStatus stunStatus = target.StatusControl.Find<StunStatus>(name, originator);
            if (stunStatus == null)
            {
                stunStatus = new StunStatus();

                stunStatus.Name = name;
                stunStatus.Duration = TurnDuration;
                target.StatusControl.Add(stunStatus, originator);
            }
            else
            {
                stunStatus.Duration = TurnDuration;
                stunStatus.Remaining = TurnDuration;
            }
        }

        if (Contains(modifiers, StatusTypeEnum.Fester))
        {
            FesterStatus fesStatus = target.StatusControl.Find<FesterStatus>(name, originator);
            if (fesStatus == null)
            {
                fesStatus = new FesterStatus();

                fesStatus.Name = name;
                fesStatus.Duration = TurnDuration;
                target.StatusControl.Add(fesStatus, originator);
            }
            else
            {
                fesStatus.Duration = TurnDuration;
                fesStatus.Remaining = TurnDuration;
            }
        }
    }

}
