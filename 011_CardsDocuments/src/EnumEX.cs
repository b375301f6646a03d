/*
 * For a [Flags] enum, returns as ints every value from 0 up to the OR of all members that is made
 * only of members' bits and contains the given flag. With A=1, B=2, C=4 and flag B, it returns 2,
 * 3, 6 and 7. Enums without FlagsAttribute return all defined values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cards.Documents;

public static class EnumEX
{
    public static List<int> GetAllEnumsWithFlag<TEnum>(this TEnum flag) where TEnum : struct, Enum
    {
        if (typeof(TEnum).BaseType != typeof(Enum))
        {
            throw new ArgumentException("T must be an Enum type");
        }

        var values = Enum.GetValues<TEnum>().Cast<int>().ToArray();
        
        if (!typeof(TEnum).GetCustomAttributes(typeof(FlagsAttribute), false).Any())
        {
            return values.ToList();
        }
        
        var forbidenValues = values.Select(v => ~v).ToArray();
        //calc. the max valid value
        var maxValue = 0;
        for (int i = 0; i < values.Length; i++)
        {
            maxValue = maxValue | values[i];
        }
        var validValues = new List<int>();
        //check all values until the max ...
        for (int i = 0; i <= maxValue; i++)
        {
            //sum check
            var t = i;
            for (int j = 0; j < forbidenValues.Length; j++)
            {
                // Each AND clears one member's bits; once nothing is left, i is a combination of
                // members. For example, 6 goes 6, 4, 0.
                t = t & forbidenValues[j];
                var v = (TEnum)(object)i;
                if (t == 0 && v.HasFlag(flag))
                {
                    validValues.Add(i);
                    break;
                }
            }
        }
        return validValues;
    }
}
