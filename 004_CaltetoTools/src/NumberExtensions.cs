/*
 * Tests whether any object reads as a number, or as zero, by formatting it with the invariant
 * culture and parsing the text back as a double with any number style.
 */
using System;
using System.Globalization;

namespace Calteto.Tools
{

    public static class NumberExtensions
    {   
        public static bool IsZero(this object obj)
        {
            if (obj is null)
                return false;

            // A decimal zero or the string "0.00" counts as zero; null and unparsable text do not.
            return double.TryParse(Convert.ToString(obj, CultureInfo.InvariantCulture), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out double d) 
                   && d == 0;
        }

        public static bool IsNumeric(this object expression)
        {
            if (expression == null)
                return false;

            return double.TryParse(Convert.ToString(expression, CultureInfo.InvariantCulture),
                System.Globalization.NumberStyles.Any, 
                NumberFormatInfo.InvariantInfo, 
                out _);
        }
    }
}  
