/*
 * Helpers for element arrays: a membership test and a readable list of the elements present.
 */
using System.Text;

public static class ElementEnumHelper
{
    /// <summary>
    /// True when any value in lookFor appears anywhere in list, found by comparing every pair. An
    /// empty lookFor or list gives false.
    /// </summary>
    public static bool Contains(ElementEnum[] list, params ElementEnum[] lookFor)
    {
        for (var i = 0; i < lookFor.Length; ++i)
        {
            for (var j = 0; j < list.Length; ++j)
            {
                if (lookFor[i] == list[j])
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Names the elements in the fixed order Fire, Water, Nature, Light, Dark, whatever the array
    /// order, so [Dark, Fire] gives 'Fire and Dark'. The separators take list.Length as the total,
    /// so each element is expected to appear once.
    /// </summary>
    public static string ToString(ElementEnum[] list)
    {
        var builder = new StringBuilder(64);
        var count = list.Length;
        var countIndex = 0;

        if (Contains(list, ElementEnum.Fire))
        {
            ++countIndex;
            builder.Append("Fire");
            if (countIndex < count - 1)
                builder.Append(", ");
            else if (countIndex < count)
                builder.Append(" and ");
        }

        if (Contains(list, ElementEnum.Water))
        {
            ++countIndex;
            builder.Append("Water");
            if (countIndex < count - 1)
                builder.Append(", ");
            else if (countIndex < count)
                builder.Append(" and ");
        }

        if (Contains(list, ElementEnum.Nature))
        {
            ++countIndex;
            builder.Append("Nature");
            if (countIndex < count - 1)
                builder.Append(", ");
            else if (countIndex < count)
                builder.Append(" and ");
        }

        if (Contains(list, ElementEnum.Light))
        {
            ++countIndex;
            builder.Append("Light");
            if (countIndex < count - 1)
                builder.Append(", ");
            else if (countIndex < count)
                builder.Append(" and ");
        }

        if (Contains(list, ElementEnum.Dark))
        {
            builder.Append("Dark");
        }

        return builder.ToString();
    }
}
