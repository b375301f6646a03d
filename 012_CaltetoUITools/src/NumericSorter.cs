/*
 * Non-generic comparer. Two strings, or a string against anything, go to StringLogicalComparer.
 * Otherwise x's own IComparable decides, then y's with the sign reversed.
 */
using System;
using System.Collections;
using Calteto.Tools;

namespace Calteto.UI.Tools
{
    public class NumericSorter : IComparer
    {
        public int Compare(object x, object y)
        {
            if (x is string && y is string)
            {
                return StringLogicalComparer.Compare((string)x, (string)y);
            }
            
            if(x is string || y is string)
            {
                return StringLogicalComparer.Compare(x as string, y as string);
            }

            if (x is IComparable)
            {
                return (x as IComparable).CompareTo(y);
            }
            if (y is IComparable)
            {
                return -Math.Sign((y as IComparable).CompareTo(x));
            }
            // Neither side is a string or an IComparable here, so both as-casts give null.
            return StringLogicalComparer.Compare(x as string, y as string);
        }
    }
}
