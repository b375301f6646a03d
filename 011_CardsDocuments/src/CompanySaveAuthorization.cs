namespace Cards.Documents;

/// <summary>
/// Rules for who may save the <see cref="Company"/> configuration document.
/// </summary>
public static class CompanySaveAuthorization
{
    /// <summary>True when the active user may edit Company documents (full metadata edit).</summary>
    public static bool HasFullCompanyWrite(user u)
    {
        // Requires an active user as well as Company edit rights; a null or inactive user is
        // refused before the role check.
        return u != null
            && u.IsActive
            && CardsAuthorization.IsEditAuthorized(u, "Company");
    }

    /// <summary>True when the active user may edit Bids (only the bidding rates may persist).</summary>
    public static bool CanPersistBiddingRates(user u)
    {
        return u != null
            && u.IsActive
            && CardsAuthorization.IsEditAuthorized(u, "Bids");
    }

    /// <summary>
    /// Document actually written to storage: full incoming config when the requester has
    /// full company write; otherwise stored config with the incoming bidding rates merged in,
    /// or null when the save is not allowed.
    /// </summary>
    public static Company DocumentToPersist(user u, Company incoming, Company stored)
    {
        // Null means nothing may be written; callers must treat it as a refusal rather than an
        // empty save.
        if (u == null || !u.IsActive || incoming == null)
        {
            return null;
        }

        // Full writers replace the whole document, bidding rates included, so this check must come
        // before the narrower Bids path.
        if (HasFullCompanyWrite(u))
        {
            return incoming;
        }

        // A Bids-only editor needs the stored document to merge into; with none stored the save is
        // refused rather than accepting the incoming config whole.
        if (!CanPersistBiddingRates(u) || stored == null)
        {
            return null;
        }

        // Only bidding rates move from incoming into stored, so a Bids editor cannot change other
        // settings.
        stored.MergeBiddingRatesFrom(incoming);
        // Carrying the incoming ETag keeps the concurrency check tied to the version the client
        // edited.
        if (!string.IsNullOrEmpty(incoming.ETag))
        {
            stored.ETag = incoming.ETag;
        }

        return stored;
    }
}
