namespace Calteto.Tools
{
    /// <summary>
    /// Logical (natural) string order: runs of digits compare by their numeric value, other characters
    /// compare without regard to case, so "A2" sorts before "a10". Null sorts before any string.
    /// </summary>
    public static class StringLogicalComparer
    {
        public static int Compare(string? x, string? y)
        {
            if (ReferenceEquals(x, y)) { return 0; }
            if (x is null) { return -1; }
            if (y is null) { return 1; }

            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int si = i, sj = j;
                    while (i < x.Length && char.IsDigit(x[i])) { i++; }
                    while (j < y.Length && char.IsDigit(y[j])) { j++; }
                    var dx = x.AsSpan(si, i - si).TrimStart('0');
                    var dy = y.AsSpan(sj, j - sj).TrimStart('0');
                    // More significant digits is the larger number; equal lengths compare digit by digit.
                    int result = dx.Length != dy.Length ? dx.Length.CompareTo(dy.Length) : dx.CompareTo(dy, StringComparison.Ordinal);
                    if (result != 0) { return Math.Sign(result); }
                }
                else
                {
                    int result = char.ToUpperInvariant(x[i]).CompareTo(char.ToUpperInvariant(y[j]));
                    if (result != 0) { return Math.Sign(result); }
                    i++;
                    j++;
                }
            }

            // All shared parts are equal: the shorter string sorts first.
            return (x.Length - i).CompareTo(y.Length - j);
        }
    }
}
