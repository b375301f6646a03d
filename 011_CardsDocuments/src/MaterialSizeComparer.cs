using Calteto.Tools;
using Length = Calteto.Tools.Length;

namespace Cards.Documents;

/// <summary>
///     Sorts material size strings by their parsed dimensions, part by part,
///     instead of by plain text.
/// </summary>
public sealed class MaterialSizeComparer : IComparer<string>
{
    /// <summary>
    /// Stateless, so one shared instance serves every sort.
    /// </summary>
    public static MaterialSizeComparer Instance { get; } = new();

    public int Compare(string x, string y)
    {
        // Nulls sort before any string; two nulls or the same reference are equal.
        if (ReferenceEquals(x, y)) return 0;
        if (x == null) return -1;
        if (y == null) return 1;

        var xParts = Parse(x);
        var yParts = Parse(y);

        // Dimensions compare left to right, so "2x4" sorts before "2x10" because 4 < 10 in the
        // second part.
        for (var i = 0; i < Math.Min(xParts.Length, yParts.Length); i++)
        {
            var c = ComparePart(xParts[i], yParts[i]);
            if (c != 0) return c;
        }

        // When all shared parts tie, the size with fewer dimensions sorts first; equal counts fall
        // back to ordinal text so distinct strings rarely compare equal.
        var lengthDiff = xParts.Length.CompareTo(yParts.Length);
        return lengthDiff == 0
            ? string.Compare(x, y, StringComparison.OrdinalIgnoreCase)
            : lengthDiff;
    }

    private static int ComparePart(in SizePart a, in SizePart b)
    {
        // Parsed dimensions sort numerically; anything unparseable sorts after
        // all parsed ones, ordinally — so the order stays total.
        if (a.Inches is { } xi && b.Inches is { } yi)
        {
            var c = xi.CompareTo(yi);
            if (c != 0) return c;
            // Equal inches still differ by prefix, then by suffix, keeping "34B" and "34C" apart.
            var prefix = string.Compare(a.Prefix, b.Prefix, StringComparison.OrdinalIgnoreCase);
            return prefix != 0 ? prefix : string.Compare(a.Suffix, b.Suffix, StringComparison.OrdinalIgnoreCase);
        }

        if (a.Inches != null) return -1;
        if (b.Inches != null) return 1;
        return string.Compare(a.Raw, b.Raw, StringComparison.OrdinalIgnoreCase);
    }

    private static SizePart[] Parse(string size)
    {
        var parts = SplitDimensions(size);
        var result = new SizePart[parts.Count];
        for (var i = 0; i < parts.Count; i++) result[i] = ParsePart(parts[i]);
        return result;
    }

    /// <summary>
    ///     Splits on '*', 'x' or 'X' wherever both sides of the separator hold a digit.
    /// </summary>
    private static List<string> SplitDimensions(string size)
    {
        var parts = new List<string>();
        var start = 0;

        for (var i = 0; i < size.Length; i++)
        {
            if (size[i] is not ('*' or 'x' or 'X')) continue;
            // A separator needs a digit on both sides, so a letter 'x' inside a word never splits
            // it.
            if (!HasDigit(size, start, i) || !HasDigit(size, i + 1, size.Length)) continue;

            parts.Add(size[start..i].Trim());
            start = i + 1;
        }

        // The last segment is always added, so the result holds at least one part even for an
        // empty string.
        parts.Add(size[start..].Trim());
        return parts;
    }

    private static bool HasDigit(string size, int from, int to)
    {
        for (var i = from; i < to; i++)
        {
            if (char.IsDigit(size[i])) return true;
        }

        return false;
    }

    private static SizePart ParsePart(string raw)
    {
        // An empty segment has no inches and sorts after every parsed part.
        if (raw.Length == 0) return new SizePart("", null, "", raw);

        // Leading characters up to the first digit, '.' or '/' become the prefix, e.g. "#" in
        // "#4".
        var numeric = 0;
        while (numeric < raw.Length && !IsNumericStart(raw[numeric])) numeric++;

        var prefix = numeric > 0 ? raw[..numeric] : "";
        var rest = raw[numeric..];

        if (TryInches(rest, out var inches)) return new SizePart(prefix, inches, "", raw);

        // Trailing letters ('34C') become a suffix when the rest parses as inches.
        var trailing = rest.Length;
        while (trailing > 0 && char.IsLetter(rest[trailing - 1])) trailing--;

        // Only a strictly shorter numeric head counts; a rest made wholly of letters stays
        // unparsed.
        if (trailing > 0 && trailing < rest.Length &&
            TryInches(rest[..trailing], out inches))
        {
            return new SizePart(prefix, inches, rest[trailing..], raw);
        }

        return new SizePart(prefix, null, rest, raw);
    }

    private static bool IsNumericStart(char c) => char.IsDigit(c) || c is '.' or '/';

    /// <summary>
    ///     The inch value of a length parsed without default units. A length
    ///     whose value is not positive only counts when the text itself is zero.
    /// </summary>
    private static bool TryInches(string text, out decimal inches)
    {
        inches = 0;
        if (string.IsNullOrWhiteSpace(text)) return false;
        // The false argument means no default unit is assumed for a bare number.
        if (!Length.TryParse(text, out Length length, false)) return false;

        inches = (decimal)length.ValueInInches;
        // Positive values are accepted at once; non-positive ones need the zero check below.
        if (length.Value is > 0) return true;

        var digits = text.Trim();
        foreach (var c in digits)
        {
            // Text such as "0", "0.0" or "0,0" counts as a real zero; anything else non-positive
            // is rejected.
            if (c is not ('0' or '.' or ',' or ' ')) return false;
        }

        return digits.Length > 0;
    }

    private readonly record struct SizePart(
        string? Prefix,
        decimal? Inches,
        string? Suffix,
        string? Raw);
}
