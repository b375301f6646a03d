/*
 * Copies, duplicates and moves bid items as trees of documents. Each public entry first unwraps
 * view-model wrappers with StripVM. CopyToAsync then clones one item through CloneMainNew,
 * attaches it to its new parent, gives it the next sort number among that parent's children,
 * stores it, and recurses depth-first over the original's children before recalculating the copy.
 * PasteItemAsync either re-parents a cut item in place or copies the subtree and then deletes the
 * original from every repository it belongs to. The synchronous methods block on their async
 * versions.
 */
using Calteto.Repository;

namespace Cards.Documents;

public class BidCopyService
{
    private readonly ILocator _loc;
    private readonly IRepository _rep;
    /// <summary>
    /// User handed to CloneMainNew for every copy this service makes.
    /// </summary>
    private readonly user _user;

    public BidCopyService(ILocator loc, IRepository rep, user u)
    {
        _loc = loc;
        _rep = rep;
        _user = u;
    }

    /// <summary>
    /// Returns the document behind a view-model wrapper, or the item itself when it is a main
    /// document; any other item throws, so each entry point fails before anything is copied.
    /// </summary>
    IBidItem StripVM(IBidItem item)
        => item switch
        {
            IBidItemVM vm when vm.Document is IBidItem i => i,
            IMainDocument => item,
            _ => throw new InvalidOperationException("Cannot strip VM from IBidItem")

        };
    public void CopyBid(IBid original, IBid newBid)
        => CopyBidAsync(original, newBid).GetAwaiter().GetResult();

    public async Task CopyBidAsync(IBid original, IBid newBid)
    {
        original = StripVM(original) as IBid;
        newBid = StripVM(newBid) as IBid;
        // Only the original bid's children are copied, each under the new bid with the next free
        // sort number there; the bid document itself is not cloned.
        var list = original.Children(_loc).FinalizeList();
        foreach (var k in list)
        {
            await CopyToAsync(k, newBid);
        }
    }

    public void CopyTo(IBidItem original, IBidItem newParent)
        => CopyToAsync(original, newParent).GetAwaiter().GetResult();

    public Task<IBidItem> CopyToAsync(IBidItem original, IBidItem newParent)
        => CopyToAsync(original, newParent, true);

    /// <summary>
    /// Only the top-level call assigns a sort number; recursive calls pass false, so copied
    /// descendants are not renumbered.
    /// </summary>
    private async Task<IBidItem> CopyToAsync(IBidItem original, IBidItem newParent, bool assignSortNumber)
    {
        original = StripVM(original);
        newParent = StripVM(newParent);
        var copy = MakeNewCopy(original, _user);
        // An item that is not a main document cannot be cloned; null tells the caller nothing was
        // copied.
        if (copy is null)
        {
            return null;
        }

        SetParent(copy, newParent);

        if (assignSortNumber)
        {
            using var kids = newParent.Children(_loc);
            copy.sortNumber = kids.NextPartSort();
        }
        // The stored instance returned here becomes the parent of the recursively copied children,
        // so they read their bid and price ids from it.
        copy = _rep.StoreNew(copy);

        var list = original.Children(_loc).FinalizeList();
        foreach (var k in list)
        {
            var kid = await CopyToAsync(k, copy, false);
        }

        // Recalculation runs only after all descendants have been copied, so it works over the
        // complete copied subtree.
        if (copy is IBasePart part)
        {
            await part.UpdateCalculateValues(_loc);
        }
        else
        {
            await copy.UpdateQuantity(_loc);
        }

        return copy;
    }

    public async Task<IBidItem> PasteItemAsync(IBidItem original, IBidItem newParent, bool cut)
    {
        original = StripVM(original);
        newParent = StripVM(newParent);

        // A cut item can't be moved into its own subtree.
        if (cut && BidPastePlanner.IsSelfOrDescendant(original, newParent, _loc))
        {
            // A null result means nothing was pasted.
            return null;
        }

        // Move: re-parent the original in place.
        if (cut && BidPastePlanner.ShouldMoveOnCut(original, _rep))
        {
            var part = original as IBasePart;

            // The move task is awaited below, before any part recalculation.
            var moveTask = original.SetParentAsync(newParent, _loc, part is null);

            using var siblings = newParent.Children(_loc);
            // The moved item goes after the existing children of its new parent.
            original.sortNumber = siblings.NextPartSort();

            if (part is not null)
            {
                await moveTask;
                await part.UpdateCalculateValues(_loc);
            }
            else
            {
                await moveTask;
            }

            return original;
        }

        // Cut (new home) and duplicate: copy the whole subtree.
        var copy = await CopyToAsync(original, newParent);
        if (cut && copy is not null)
        {
            // The original is deleted only when the copy succeeded, so a failed clone leaves it in
            // place.
            DeleteFromOwningRepositories(original);
        }

        return copy;
    }

    /// <summary>
    /// Deletes depth-first, children before their parent; items that are not documents are skipped,
    /// but their children are still visited.
    /// </summary>
    private void DeleteFromOwningRepositories(IBidItem item)
    {
        var main = StripVM(item);
        var list = main.Children(_loc).FinalizeList();
        foreach (var k in list)
        {
            DeleteFromOwningRepositories(k);
        }

        if (main is not IDocument doc)
        {
            return;
        }

        // A document may belong to several repositories and is deleted from each one.
        var reps = doc.Repositories(_loc);
        foreach (var rep in reps)
        {
            rep.Delete(doc);
        }
    }

    private IBidItem MakeNewCopy(IBidItem item, IUser u)
    {
        return item switch
        {
            IMainDocument main => main.CloneMainNew(u) as IBidItem,
            _ => null
        };
    }

    /// <summary>
    /// Under a bid that is not a price, the price id is null, so a non-price copy has its price id
    /// cleared. Under any other parent the copy inherits the parent's price id, or has it cleared
    /// when that id is empty. A price copied under a bid takes the bid's number.
    /// </summary>
    private void SetParent(IBidItem kid, IBidItem parent)
    {
        kid.SetMyParent(parent);
        var priceId = parent is IBid b and not IBidPrice ? null : parent.priceId;
        FixIds(kid, parent.bidId, priceId);
        if (kid is not IBidPrice && !priceId.NotEmpty())
        {
            kid.SetPriceId(string.Empty);
        }
        if (kid is IBidPrice kp)
        {
            if (parent is IBid bp)
            {
                kp.number = bp.number;
            }
        }
    }

    /// <summary>
    /// Empty ids are skipped rather than written, and a price never has its price id set here.
    /// </summary>
    private static void FixIds(IBidItem bi, string bidId, string priceId)
    {
        if (bidId.NotEmpty())
        {
            bi.SetBidId(bidId);
        }
        if (bi is not IBidPrice && priceId.NotEmpty())
        {
            bi.SetPriceId(priceId);
        }
    }

}
