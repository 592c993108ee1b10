using System;
using System.Collections.Generic;
using System.Linq;

public class BackendRankingPeriod
{
    /// <summary>
    /// One shared instance per enum value, filled by the static constructor; looking up a value not
    /// defined in the enum throws KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<BackendRankingPeriodType, BackendRankingPeriod> Types = new Dictionary<BackendRankingPeriodType, BackendRankingPeriod>();

    public static readonly int MASK_ALL;

    public BackendRankingPeriodType Type
    {
        get;
        private set;
    }

    public int Mask
    {
        // The mask is the enum's integer value, so masks only combine cleanly when each enum
        // member is a distinct bit.
        get { return (int)Type; }
    }

    private BackendRankingPeriod(BackendRankingPeriodType type)
    {
        Type = type;
    }

    static BackendRankingPeriod()
    {
        var periodValues = Enum.GetValues(typeof(BackendRankingPeriodType));
        foreach (BackendRankingPeriodType value in periodValues)
        {
            Types[value] = new BackendRankingPeriod(value);
        }
        // ORs every defined enum value into one mask.
        MASK_ALL = BuildMask(periodValues.Cast<BackendRankingPeriodType>());
    }

    public static int GetMaskAllBut(params BackendRankingPeriodType[] butTypes)
    {
        var mask = MASK_ALL;
        foreach (var type in butTypes)
        {
            // XOR clears the type's bit from the full mask, but a type listed twice toggles its
            // bit back on.
            mask ^= Types[type].Mask;
        }
        return mask;
    }

    public static bool IsRankeable(int mask, BackendRankingPeriod ranking)
    {
        // True when the mask shares any bit with the ranking's mask.
        return 0 != (mask & ranking.Mask);
    }

    public static int BuildMask(IEnumerable<BackendRankingPeriodType> rankings)
    {
        var mask = 0;
        foreach (var type in rankings)
        {
            mask |= Types[type].Mask;
        }
        return mask;
    }
}
