/*
 * String comparers for sorting. StringNumericComparer delegates to StringLogicalComparer.
 * PhaseComparer adds a rule that blank values sort together at one end: last by default, or first
 * when its flag is false.
 */
using System.Collections.Generic;
using Calteto.Tools;

namespace Calteto.UI.Tools
{
    /// <summary>
    /// Compares strings ot of order, but treats numbers as numbers
    /// </summary>
    public class StringNumericComparer : IComparer<string>
    {
        public StringNumericComparer() { }

        public virtual int Compare(string x, string y)
        {
            return StringLogicalComparer.Compare(x, y);
        }
    }

    public class PhaseComparer : StringNumericComparer
    {
        private bool orderEmptyPhaseLast;

        public PhaseComparer(bool OrderEmptyPhaseLast = true)
        {
            this.orderEmptyPhaseLast = OrderEmptyPhaseLast;
        }

        public override int Compare(string x, string y)
        {
            // Blankness comes from the IsNullOrWhiteSpace extension, and two flagged values
            // compare as 0 whatever their text.
            bool x_null = x.IsNullOrWhiteSpace();
            bool y_null = y.IsNullOrWhiteSpace();
            if (x_null || y_null)
            {
                if (x_null && y_null)
                {
                    return 0;
                }

                if (x_null)
                {
                    // With orderEmptyPhaseLast true, a blank x gives 1, so it sorts after any
                    // non-blank y; a false flag turns this into -1.
                    if (!this.orderEmptyPhaseLast)
                    {
                        return -1;
                    }
                    return 1;
                }
                else
                {
                    // Mirror of the x case, so when exactly one side is blank, Compare(a, b) and
                    // Compare(b, a) have opposite signs.
                    if (!this.orderEmptyPhaseLast)
                    {
                        return 1;
                    }
                    return -1;
                }
            }
            return base.Compare(x, y);
        }
    }
}
