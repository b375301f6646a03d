using System;
using System.Collections.Generic;

namespace Calteto.Tools
{
    /// <summary>
    /// A string on either side sends both values to StringLogicalComparer, with any non-string side
    /// passed as null. Otherwise the first IComparable side does the comparison.
    /// </summary>
    public class NumericComparer : IComparer<object?>
    {
        public NumericComparer()
        {
        }

        /// <summary>
        /// If either value is a string, the values are compared with the StringLogicalComparer;
        /// otherwise an IComparable value compares itself with the other one.
        /// </summary>
        public int Compare(object? x, object? y) => x switch
        {
            string xs when y is string ys => StringLogicalComparer.Compare(xs, ys),
            string _ => StringLogicalComparer.Compare(x as string, y as string),
            _ when y is string => StringLogicalComparer.Compare(x as string, y as string),
            IComparable xc => xc.CompareTo(y),
            _ => y switch
            {
                IComparable yc => -Math.Sign(yc.CompareTo(x)),
                _ => StringLogicalComparer.Compare(x as string, y as string)
            }
        };
    }
}
