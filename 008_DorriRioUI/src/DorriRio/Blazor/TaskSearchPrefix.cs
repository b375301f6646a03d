using System.Text.RegularExpressions;

namespace DorriRio.Blazor;

/// <summary>
/// Recognizes a leading <c>word:</c> in a search box's text, so the tab's
/// search can aim itself at one field instead of OR-filtering all fields.
/// </summary>
public static class TaskSearchPrefix
{
    /// <summary>
    /// Maps a typed prefix to a field, ignoring case.
    /// </summary>
    private static readonly Dictionary<string, Field> Prefixes =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["desc"] = Field.Description,
            ["description"] = Field.Description,
            ["assigned"] = Field.AssignedTo,
            ["glue"] = Field.Glue,
            ["job"] = Field.Glue,
            ["due"] = Field.DueDate,
            ["completed"] = Field.CompletedOn,
            ["created"] = Field.CreatedDate,
            ["by"] = Field.CreatedBy,
            ["createdby"] = Field.CreatedBy,
            ["bucket"] = Field.Bucket,
            ["days"] = Field.ActiveDays,
        };

    /// <summary>
    /// Only ASCII letters before the first colon count as a prefix; "due date: x" or "a1:x" do not
    /// match, and the greedy remainder keeps any later colons, e.g. "desc:a:b" gives "a:b".
    /// </summary>
    private static readonly Regex Pattern =
        new(@"^\s*([a-z]+):(.*)$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Parses <paramref name="text"/> for a known prefix at its start.
    /// </summary>
    /// <param name="allowGlue">
    /// Whether a prefix naming the glue field is accepted.
    /// </param>
    public static bool TryParse(string? text, bool allowGlue, out Parsed parsed)
    {
        parsed = default;
        // Null or empty text never aims the search, leaving the caller's all-field filtering in
        // place.
        if (string.IsNullOrEmpty(text)) return false;

        var match = Pattern.Match(text);

        // An unknown word before a colon, such as "http:", is not a prefix, so the whole text is
        // searched as typed.
        if (!match.Success ||
            !Prefixes.TryGetValue(match.Groups[1].Value, out var field))
            return false;

        // "glue:" and "job:" are rejected where glue is not allowed, so that text falls back to a
        // plain search instead of an aimed one.
        if (field == Field.Glue && !allowGlue) return false;

        // Only leading whitespace is trimmed from the remainder, so
        // "desc:ice rink" still matches mid-phrase text.
        var remainder = match.Groups[2].Value.TrimStart();
        // The remainder may be empty, e.g. "due:" yields DueDate with "", and the caller must
        // handle that.
        parsed = new Parsed(field, remainder);
        return true;
    }

    /// <summary>One matchable field the search can be aimed at.</summary>
    public enum Field
    {
        Description,
        AssignedTo,
        Glue,
        DueDate,
        CompletedOn,
        CreatedDate,
        CreatedBy,
        Bucket,
        ActiveDays,
    }

    /// <param name="Field">The field the prefix named.</param>
    /// <param name="Remainder">What follows the colon, leading whitespace trimmed.</param>
    public readonly record struct Parsed(Field Field, string Remainder);
}
