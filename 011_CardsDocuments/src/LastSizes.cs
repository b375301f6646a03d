/*
 * Remembers recently entered sizes per type and recently entered types, so an entry ending in "+"
 * can be filled in from that history. GetLastSize and GetLastType either resolve a "+" entry
 * against the stored lists or record the plain entry through StoreLastSize or StoreLastType and
 * return it. Both lists go through StoreLast, which orders them by last use with the newest at the
 * end.
 */
using System.Collections.Generic;
using System.Linq;

namespace Cards.Documents;

public static class LastSizes
{
    private static readonly Dictionary<string, List<string>> sizes = new Dictionary<string, List<string>>();
    private static readonly List<string> types = new List<string>();
    public const string plus = "+";
    private static object typelock = new object();
    private static object sizelock = new object();
    private static object itemsLock = new object();
    /// <summary>
    /// With sizes["A"] = ["10x20", "12x30"]: "+" gives "12x30", "12+" gives "12x30", "15+" gives
    /// "15", and "12x40" is stored and returned. With no type, only the "+" is stripped and nothing
    /// is stored.
    /// </summary>
    public static string GetLastSize(string type, string size)
    {
        if (string.IsNullOrWhiteSpace(size)) return string.Empty;
        var search = size.StripPlus();
        if (string.IsNullOrWhiteSpace(type)) return search;
        if (size.EndsWith(plus))
        {
            var ok = sizes.ContainsKey(type);
            if (size == plus && ok) return sizes[type].LastOrDefault();
            if (ok) return sizes[type].FirstOrDefault(s => s.StartsWith(search)) ?? search;
        }
        else StoreLastSize(type, size);

        return search;
    }
    public static string GetLastType(string type)
    {
        if (type == null) return string.Empty;
        if (type.EndsWith(plus))
        {
            if (type == plus) return types.LastOrDefault();
            var search = type.Substring(0, type.Length - 1);
            return types.FirstOrDefault(s => s.StartsWith(search)) ?? search;
        }
        StoreLastType(type);

        return type == plus ? string.Empty : type;
    }
    public static void StoreLastSize(string type, string size)
    {
        lock (sizelock)
        {
            if (sizes.ContainsKey(type)) StoreLast(sizes[type], size);
            else sizes.Add(type, new List<string> { size });
        }
    }
    public static void StoreLastType(string type) => StoreLast(types, type);
    /// <summary>
    /// An existing entry is moved to the end instead of being added twice. When the list reaches
    /// 50, the oldest entry is dropped, so at most 49 remain.
    /// </summary>
    private static void StoreLast<T>(List<T> items, T last)
    {
        lock(itemsLock)
        {
            var index = items.IndexOf(last);
            if (index != -1) items.RemoveAt(index);
            items.Add(last);
            if (items.Count >= 50) items.RemoveAt(0);
        }
    }
    private static string StripPlus(this string size) => size != null && size.EndsWith(plus) ? size.Substring(0, size.Length - 1) : size;
}
