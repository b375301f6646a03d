using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

/// <summary>
/// The Takeoff cut/paste rules, as pure functions over the document model. A takeoff body
/// is a hierarchy, and "cut" moves a node from wherever it sits in that hierarchy to
/// wherever the cursor is, so every rule here — what can be cut, where it lands, what a
/// paste expands into — is a question about links and parents rather than about flat
/// list rows.
/// </summary>
public static class BidPastePlanner
{
    #region Shape of the model

    /// <summary>
    /// VM rows flow through the Takeoff editor as often as documents do; the rules read
    /// the document behind a row.
    /// </summary>
    public static IBidItem Unwrap(IBidItem item)
    {
        // A VM with no document behind it is treated as the row itself.
        return item is IBidItemVM vm && vm.Document is IBidItem d ? d : item;
    }

    /// <summary>Whether the row is a price.</summary>
    public static bool IsPrice(IBidItem item) => Unwrap(item) is IBidPrice;

    /// <summary>
    /// The node kinds the takeoff grid is free-form about — a group, a part, an item link,
    /// or a nested takeoff.
    /// </summary>
    public static bool IsTakeoffChild(IBidItem item)
    {
        var d = Unwrap(item);
        return d is IBidGroup or IBidPart or IBidItemLink or IBidNest;
    }

    /// <summary>Whether Cut offers this row at all: a price or a takeoff child.</summary>
    public static bool CanCut(IBidItem item) => IsPrice(item) || IsTakeoffChild(item);

    #endregion

    #region Cut-then-paste mode

    /// <summary>
    /// Whether the item already belongs to the destination repository, so a cut moves it
    /// rather than copying it.
    /// </summary>
    public static bool ShouldMoveOnCut(IBidItem item, IRepository destination)
    {
        var id = destination?.Id;
        // A null destination or one without an id means copy, never move.
        return id is not null && Unwrap(item).Repositories.Contains(id);
    }

    /// <summary>
    /// Whether the destination is the item itself or lies beneath it, checked by walking
    /// upward from the destination through <see cref="ParentOf"/>.
    ///
    /// <para>
    /// A fresh, id-less row is neither self nor descendant.
    /// </para>
    /// </summary>
    public static bool IsSelfOrDescendant(IBidItem item, IBidItem destination, ILocator loc)
    {
        item = Unwrap(item);
        // Without an id, nothing up the chain can match, and comparing empty ids would wrongly
        // match other id-less rows.
        if (item.Id.IsEmpty()) return false;
        var current = Unwrap(destination);
        // The guard caps the walk at TreeWalkLimit steps, so a parent cycle ends as "not a
        // descendant" instead of spinning.
        for (var guard = 0; guard < TreeWalkLimit && current is not null; current = ParentOf(current, loc), guard++)
        {
            if (current.Id == item.Id) return true;
        }
        return false;
    }

    /// <summary>
    /// The node one step up <paramref name="item"/>'s takeoff parent chain
    /// (<see cref="IHaveParent.parentId"/>). <see langword="null"/> for a bid that is not a
    /// price, when there is no parent, or when the parent is not in the cache.
    /// </summary>
    public static IBidItem ParentOf(IBidItem item, ILocator loc)
    {
        item = Unwrap(item);
        // A document-level bid that is not a price is the top of the takeoff chain, so the upward
        // walk always ends there rather than climbing into whatever holds the bid.
        if (item is IBid b && b is not IBidPrice) return null;
        return item is IHaveParent { parentId: var pid } && pid.NotEmpty()
            ? IRepositoryEX.CacheItem(loc, pid) as IBidItem is { } p ? Unwrap(p) : null
            : null;
    }

    /// <summary>The document-level <c>bid</c> a takeoff chain leads back to.</summary>
    public static IBid FindBid(IBidItem item, ILocator loc)
    {
        var current = Unwrap(item);
        for (var guard = 0; guard < TreeWalkLimit && current is not null; current = ParentOf(current, loc), guard++)
        {
            if (current is IBid { } b and not IBidPrice) return b;
        }
        // When the parent chain breaks before reaching a bid, for example a parent missing from
        // the cache, the row's own bidId is the fallback.
        return Unwrap(item).bidId is var bidId && bidId.NotEmpty()
            ? IRepositoryEX.CacheItem<bid>(loc, bidId)
            : null;
    }

    /// <summary>
    /// The node a pasted child should land in, from wherever the cursor is:
    /// <list type="bullet">
    /// <item>a price or group is already a parent, and is used as-is;</item>
    /// <item>a document-level <c>bid</c> lands on its preferred price;</item>
    /// <item>
    /// anything else lands in its own parent, with a parent bid again resolved to its
    /// preferred price.
    /// </item>
    /// </list>
    /// </summary>
    public static IBidItem ResolveChildContainer(IBidItem current, ILocator loc)
    {
        var d = Unwrap(current);
        if (d is IBidPrice or IBidGroup) return d;
        // A bid with no prices resolves to null here, so callers must handle a paste with no
        // container.
        if (d is IBid { } b and not IBidPrice) return PreferredPrice(b, loc);

        var parent = ParentOf(d, loc);
        return parent switch
        {
            IBidPrice or IBidGroup => parent,
            IBid host => PreferredPrice(host, loc),
            var p => p,
        };
    }

    /// <summary>
    /// The cut set with id-less rows and anything nested inside another entry removed, so
    /// a node is not pasted both on its own and with its ancestor.
    /// </summary>
    public static IReadOnlyList<IBidItem> TopLevel(IEnumerable<IBidItem> items, ILocator loc)
    {
        // Id-less rows are dropped before the id set is built, so they can neither be kept nor
        // shadow another row.
        var all = items.Select(Unwrap).Where(i => i.Id.NotEmpty()).ToList();
        var ids = new HashSet<string>(all.Select(i => i.Id));
        // This looks at the whole ancestor chain, not only the direct parent. With rows A, B under
        // A, and C under B, only A is kept.
        return all.Where(i => !HasAncestorInSet(i, ids, loc)).ToList();
    }

    /// <summary>
    /// The clipboard set for a cut: <see cref="TopLevel"/>, or an empty set when there are
    /// no items.
    /// </summary>
    public static IReadOnlyList<IBidItem> NormalizeForClipboard(IEnumerable<IBidItem> items, ILocator loc)
    {
        return items == null ? [] : TopLevel(items, loc);
    }

    /// <summary>
    /// The cut rows a paste must still deliver, given the ids of the pasted nodes that
    /// actually landed.
    /// </summary>
    /// <returns>
    /// Every cut entry whose expansion (<see cref="ExpandCopiedBids"/>) is empty, or holds
    /// an id-less node or a node that is not in <paramref name="placedIds"/>.
    /// </returns>
    public static IReadOnlyList<IBidItem> UnplacedCutRows(
            IEnumerable<IBidItem> rows, IReadOnlySet<string> placedIds, ILocator loc)
    {
        var unplaced = new List<IBidItem>();
        foreach (var row in rows)
        {
            var item = Unwrap(row);
            var expansion = ExpandCopiedBids([item], loc);
            // A row counts as placed only if every node it expands into landed. A bid with no
            // children expands to nothing, so it always stays unplaced.
            if (expansion.Count != 0
                && !expansion.Any(c => c.Id.IsEmpty() || !placedIds.Contains(c.Id)))
            {
                continue;
            }
            unplaced.Add(item);
        }
        return unplaced;
    }

    /// <summary>
    /// What a paste actually copies, given the cut set: a <see cref="bid"/> never pastes
    /// as a node of its own — it expands into its children, each its own node. Every
    /// other row pastes as copied, and the result is reduced to <see cref="TopLevel"/>.
    /// </summary>
    public static IReadOnlyList<IBidItem> ExpandCopiedBids(IEnumerable<IBidItem> items, ILocator loc)
    {
        var expanded = new List<IBidItem>();
        foreach (var raw in items)
        {
            var item = Unwrap(raw);
            if (item is IBid { } bid and not IBidPrice)
            {
                foreach (var price in bid.Children(loc).FinalizeList())
                    expanded.Add(Unwrap(price));
            }
            else
            {
                expanded.Add(item);
            }
        }
        // The reduction runs after expansion, so a cut child that also sits under a pasted price
        // is pasted only once.
        return TopLevel(expanded, loc);
    }

    #endregion

    #region Private

    /// Parent chains in the takeoff are a handful deep; this only stops a malformed cycle
    /// from looping.
    private const int TreeWalkLimit = 64;

    private static IBidPrice PreferredPrice(IBid bid, ILocator loc)
    {
        var prices = bid.Prices(loc).FinalizeList();
        // The order of choice is the base price, then the first price included in base, then the
        // first price at all. The result is null only when the bid has no prices.
        return prices.FirstOrDefault(p => p is { IsBase: true })
            ?? prices.FirstOrDefault(p => p.IncludeInBase)
            ?? prices.FirstOrDefault();
    }

    private static bool HasAncestorInSet(IBidItem item, HashSet<string> ids, ILocator loc)
    {
        // The walk starts at the parent, so an item is never counted as its own ancestor.
        var current = ParentOf(item, loc);
        for (var guard = 0; guard < TreeWalkLimit && current is not null; current = ParentOf(current, loc), guard++)
        {
            if (ids.Contains(current.Id)) return true;
        }
        return false;
    }

    #endregion
}
