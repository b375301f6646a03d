/*
 * Filter choices for submittals, from Active = 0 through Void = 7.
 */
namespace Cards.Documents
{
    public enum SubmittalFilter
    {
        Active,
        All,
        InReview,
        NeedsRev,
        AtReviewer,
        OnHold,
        Approved,
        Void
    }
}
