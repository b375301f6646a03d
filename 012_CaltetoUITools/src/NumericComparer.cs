/*
 * Orders two objects by the same rules as NumericSorter, but as a generic IComparer<object> backed
 * by a NaturalComparer instance. Strings go to natural comparison, and other values to their own
 * IComparable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Calteto.Tools;

namespace Calteto.UI.Tools
{
    public class NumericComparer : IComparer<object>
    {

        public NumericComparer()
        {

        }

        public int Compare(object x, object y)
        {
            return numericCompare(x, y);
        }

        private NaturalComparer comp = new NaturalComparer();

        private int numericCompare(object x, object y)
        {
            if (x is string && y is string)
            {
                return comp.Compare((string)x, (string)y);
            }

            // With only one side a string, the other side reaches the natural comparer as null.
            if(x is string || y is string)
            {
                return comp.Compare(x as string, y as string);
            }

            if (x is IComparable)
            {
                return (x as IComparable).CompareTo(y);
            }
            if (y is IComparable)
            {
                // y is asked instead and the sign is flipped, so the result still reads as x
                // against y; e.g. y.CompareTo(x) = 5 gives -1.
                return -Math.Sign((y as IComparable).CompareTo(x));
            }
            return comp.Compare(x as string, y as string);
        }

    }
}
