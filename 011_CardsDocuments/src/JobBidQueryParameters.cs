/*
 * Extends QueryParameters with a job id, a job number and a list of bid numbers, all as plain
 * auto-properties.
 */
using System.Collections.Generic;
using Calteto.Repository;

namespace Cards.Documents
{
    public class JobBidQueryParameters : QueryParameters
    {
        public string JobId { get; set; }

        public string JobNumber { get; set; }

        public List<string> BidNumbers { get; set; }
    }
}
