/*
 * Orders phase strings with the numeric-aware base comparison, but groups null, empty and
 * whitespace-only values together, at the end by default or at the start.
 */
namespace Calteto.Tools
{
    public class PhaseComparer : StringNumericComparer
    {
        bool orderEmptyPhaseLast;

        public PhaseComparer(bool OrderEmptyPhaseLast = true)
        {
            orderEmptyPhaseLast = OrderEmptyPhaseLast;
        }

        public override int Compare(string? x, string? y)
        {
            bool xIsNullOrWhiteSpace = x.IsNullOrWhiteSpace();
            bool yIsNullOrWhiteSpace = y.IsNullOrWhiteSpace();
            if (xIsNullOrWhiteSpace || yIsNullOrWhiteSpace)
            {
                if (xIsNullOrWhiteSpace && yIsNullOrWhiteSpace)
                {
                    return 0;
                }
                else if (xIsNullOrWhiteSpace)
                {
                    // With the default, ("", "2") gives 1, so the empty phase sorts after "2".
                    return orderEmptyPhaseLast ? 1 : -1;
                }
                else
                {
                    return orderEmptyPhaseLast ? -1 : 1;
                }
            }

            return base.Compare(x, y);
        }
    }
}
