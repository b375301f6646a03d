using System.Linq;
using Calteto.Repository;

namespace Cards.Documents;

/// <summary>
/// Who may view and who may save bids.
/// </summary>
public static class BidSaveAuthorization
{
    /// <summary>
    /// True when the user may view bids. A null user may not.
    /// </summary>
    public static bool MayView(user user)
    {
        if (user == null) return false;
        // Viewing uses CanViewBids while saving needs the "Bids" edit role. These are separate
        // checks, which is what lets IsReadOnly be true.
        return user.CanViewBids();
    }

    /// <summary>
    /// True when the user holds edit rights for the <c>Bids</c> role.
    /// A null user is not authorized.
    /// </summary>
    public static bool MaySave(user user)
    {
        if (user == null) return false;
        return CardsAuthorization.IsEditAuthorized(user, "Bids");
    }

    /// <summary>
    /// True when the user can view bids but may not save them.
    /// </summary>
    public static bool IsReadOnly(user user) => MayView(user) && !MaySave(user);

    /// <summary>
    /// True when <paramref name="docType"/> has an authorization policy whose
    /// role is <c>Bids</c>.
    /// </summary>
    public static bool IsBidType(string docType)
    {
        if (string.IsNullOrEmpty(docType)) return false;
        // The name must have a registered policy whose role is exactly "Bids" (ordinal,
        // case-sensitive).
        return CardsAuthorization.TryGetFuncAuthorizedPolicy(docType, out var policy)
            && policy.Role == "Bids";
    }

    /// <summary>
    /// True when <paramref name="doc"/> is a bid document — by its declared
    /// <see cref="IDocumentBase.docType"/>, falling back to the CLR type name.
    /// </summary>
    public static bool IsBidDocument(object? doc)
    {
        if (doc is null) return false;
        // The declared docType is tried first. The CLR type name is still checked, so a class
        // whose name is registered counts even when its docType is not.
        if (doc is IMainDocument mine && IsBidType(mine.docType)) return true;
        return IsBidType(doc.GetType().Name);
    }

    /// <summary>
    /// Calls AcceptChanges on every bid document held by the repository.
    /// </summary>
    public static void DiscardEdits(IRepository? repository)
    {
        // A null repository is a no-op. Every bid document must implement IDocumentChangeTracker,
        // or the cast below throws.
        if (repository is null) return;
        // Snapshot first, so the collection is not modified while enumerating.
        foreach (var doc in repository.AllItems().Where(IsBidDocument).ToList())
            ((IDocumentChangeTracker)doc).AcceptChanges();
    }
}
