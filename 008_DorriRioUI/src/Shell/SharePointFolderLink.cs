using Cards.Documents;
using Cards.Services.Files;

namespace Dorririo.UI.Shell
{
    /// <summary>Builds the SharePoint folder URLs for the two document kinds whose files live on SharePoint: jobs and bids. Other document kinds yield no URL, and BlockedReason explains why no folder link is available.</summary>
    public static class SharePointFolderLink
    {
        /// <summary>The SharePoint tenant prefix.</summary>
        public const string Origin = "https://tenant.sharepoint.example";

        /// <summary>The bids library's site path segment.</summary>
        public const string BidsSite = "BIDS2";

        /// <summary>The default document library.</summary>
        public const string DocumentsLibrary = "Shared Documents";

        public const string NoFolderReason = "This item has no SharePoint folder.";

        public const string BidNumberMissing = "This bid has no number, so its SharePoint folder can't be opened.";

        public const string BidYearMissing = "This bid number has no year, so its SharePoint folder can't be opened.";

        public const string JobYearMissing = "This job number has no year, so its SharePoint folder can't be opened.";

        public const string JobNameMissing = "This job has no folder name, so its SharePoint folder can't be opened.";

        /// <summary>The site for a job's year.</summary>
        public static string JobsSite(int year)
        {
            return SharePointLinks.JobsSite(year);
        }

        /// <summary>The SharePoint folder URL for a job or bid row, or null when the row isn't one of those kinds or no folder can be derived.</summary>
        public static string TryCreate(SearchWrapper row)
        {
            // Only jobs and bids have folders; a job check comes first, so an item that is both
            // resolves as a job.
            switch (row.Item)
            {
                case IJob job: return SharePointLinks.TryJobFolder(job);
                case IBid bid: return SharePointLinks.TryBidFolder(bid);
                default: return null;
            }
        }

        /// <summary>The message explaining why a row has no SharePoint folder link. Branch order: job checks, then bid checks, then every other document kind.</summary>
        public static string BlockedReason(SearchWrapper row)
        {
            switch (row.Item)
            {
                // Cases run top to bottom: a job's missing year is reported before a missing
                // folder name.
                case IJob job when !SharePointLinks.TryYear(job.number, out _):
                    return JobYearMissing;

                case IJob job when string.IsNullOrWhiteSpace(SharePointLinks.JobFolderName(job)):
                    return JobNameMissing;

                // A blank bid number is checked before the year, since no year can be read from an
                // empty number.
                case IBid bid when string.IsNullOrWhiteSpace(bid.number):
                    return BidNumberMissing;

                case IBid bid when !SharePointLinks.TryYear(bid.number, out _):
                    return BidYearMissing;

                // Fallbacks for a job or bid that passes every check above but still yields no
                // folder.
                case IJob _:
                    return JobNameMissing;

                case IBid _:
                    return BidNumberMissing;

                default:
                    return NoFolderReason;
            }
        }
    }
}
