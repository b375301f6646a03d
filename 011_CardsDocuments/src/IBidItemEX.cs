/*
 * Extension helpers that walk a bid item's parent chain through an ILocator. They sum child
 * totals, build backslash-separated paths and find the nearest ancestor calculation that
 * auto-combines scope. A null child list totals 0, and an item with no parent has an empty parent
 * path.
 */
namespace Cards.Documents;

using Calteto.Repository;

public static class IBidItemEX
{
    public static decimal ChildrenTotal(this IBidItem item, ILocator loc)
    {
        var children = item.Children(loc);
        return children?.Sum(static c => c.grandtotal) ?? 0.0m;
    }

    /// <summary>
    /// Each ancestor's PathName is put in front, so the root comes first: item C under B under A
    /// yields A\B\C.
    /// </summary>
    public static string GetPath(this IBidItem item, ILocator loc)
    {
        var rs = item.PathName;
        var parent = item.BidParent(loc);
        while (parent is not null)
        {
            rs = $"{parent.PathName}\\{rs}";
            parent = parent.BidParent(loc);
        }

        return rs;
    }

    /// <summary>
    /// The climb stops with null at the first parent that is not an ICalculation, even if an
    /// ancestor further up would qualify.
    /// </summary>
    public static ICalculation? AutoScopeParent(this ICalculation calc, ILocator loc)
    {
        if (calc.Parent(loc) is ICalculation calculation)
        {
            return calculation.AutoCombineScope ? calculation : calculation.AutoScopeParent(loc);
        }

        return null;
    }

    public static string GetParentPath(this IBidItem item, ILocator loc)
    {
        var parent = item.BidParent(loc);
        return parent is null ? string.Empty : GetPath(parent, loc);
    }
}
