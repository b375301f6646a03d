/*
 * Runs the steps after a job extra property is committed. A bid number change reloads bid prices
 * and the estimator first, then the screen is notified, then the job is recalculated unless told
 * not to.
 */
using Cards.Documents;

namespace Dorririo.UI.Jobs;

public static class JobExtrasEdit
{
    /// <summary>
    /// True only for PriceType, RoundPrice and price; null gives false.
    /// </summary>
    public static bool IsChildPriceRecalc( string? property ) => property is "PriceType" or "RoundPrice" or "price";

    public static void CommitExtra( IJobExtrasScreen screen, IJobExtra extra, string property )
    {
        // The shorter overloads default both recalcJob and reloadBid to true.
        CommitExtra( screen, extra, property, recalcJob: true );
    }

    public static void CommitExtra( IJobExtrasScreen screen, IJobExtra extra, string property, bool recalcJob )
    {
        CommitExtra( screen, extra, property, recalcJob, reloadBid: true );
    }

    public static void CommitExtra( IJobExtrasScreen screen, IJobExtra extra, string property, bool recalcJob, bool reloadBid )
    {
        if( property == "BidNo" && reloadBid )
        {
            screen.LoadBidPrices( extra );
            screen.UpdateEstimator( extra );
        }
        screen.NotifyExtraPropertyCommitted( extra, property );
        if( recalcJob ) screen.RecalcJob();
    }
}
