namespace Cards.Documents;

public static class RepositoryExtension
{
    /// <summary>
    /// How many times search occurs in text, counting ordinal matches that do not overlap.
    /// </summary>
    public static int GetCount(this string text, string search)
    {
        if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(search))
            return 0;
        int count = 0;
        for (int i = text.IndexOf(search, StringComparison.Ordinal); i >= 0; i = text.IndexOf(search, i + search.Length, StringComparison.Ordinal))
            count++;
        return count;
    }
}
