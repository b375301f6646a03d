/*
 * Passes both strings to StringLogicalComparer.Compare. Compare is virtual so subclasses such as
 * PhaseComparer can handle special cases first.
 */
using System.Collections.Generic;

namespace Calteto.Tools
{
    public class StringNumericComparer : IComparer<string>
    {
        public StringNumericComparer()
        {
        }

        public virtual int Compare(string? x, string? y)
        {
            return StringLogicalComparer.Compare(x, y);
        }
    }
}
