/*
 * Splits a profile string into a material type alias and the size text that follows it. LoadData
 * must run first: it waits for the cache to load, then groups the sorted type aliases by their
 * first character. GuessSize then searches only the group for the profile's first character.
 */
using Cards.Documents;

namespace Cards.Services;

public class ProfileConverter
{
    private IMTypeMSizeCache _sizeCache;

    private Dictionary<char, List<string>> _mtypealiases;

    private List<string> mtypeAliases;

    public ProfileConverter(IMTypeMSizeCache cache)
    {
        _mtypealiases = new();
        _sizeCache = cache;
    }

    public async Task LoadData()
    {
        await _sizeCache.Loading();
        var _m = await _sizeCache.GetMTypeAliases();
        mtypeAliases = _m.OrderBy(t => t).ToList();

        foreach (var s in mtypeAliases)
        {
            char c = s[0];
            if (!_mtypealiases.ContainsKey(c))
            {
                _mtypealiases[c] = new();
            }
            _mtypealiases[c].Add(s);
        }
    }

    public (string type, string size) GuessSize(string profile)
    {
        // An empty profile gives two empty strings. An unknown first character gives an empty
        // type, and a known first character with no matching alias gives a null type; in both of
        // those cases the size is the whole profile.
        if (profile == null || profile.Length == 0)
        {
            return ("", "");
        }
        char firstChar = profile.FirstOrDefault();
        if (!_mtypealiases.ContainsKey(firstChar))
        {
            return ("", profile);
        }

        // Longer aliases are tried first so the longest prefix wins: with W and WT known, "WT6x7"
        // gives ("WT", "6x7") rather than ("W", "T6x7").
        var typeAliasList = _mtypealiases[firstChar].OrderByDescending(a => a.Length).ToList();

        for (int j = 0; j < typeAliasList.Count; j++)
        {
            string mtypeAlias = typeAliasList[j];
            if (profile.StartsWith(mtypeAlias))
            {
                return (mtypeAlias, profile[mtypeAlias.Length..]);
            }
        }

        return (null, profile);
    }
}
