using System.Text.Json.Serialization;
using Cards.Documents;
using Calteto.Documents;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents
{
    public class BidJobGlue : SubDocument
    {
        /// <summary>
        /// Fields start as empty strings rather than null, so Label and the id checks never get
        /// null here.
        /// </summary>
        private string _jobId = string.Empty;
        private string _jobNumber = string.Empty;
        private string _jobPriceId = string.Empty;
        private string _jobPriceNumber = string.Empty;

        /// <summary>
        /// jobId. only really oringinally set by the clerk. The version actually used it obtained in the repository transform. 
        /// </summary>
        public string jobId
        {
            get { return _jobId; }
            set { this.Set(ref _jobId, value); }
        }


        /// <summary>
        /// Jobnumber. only really oringinally set by the clerk. 
        /// </summary>
        public string jobNumber
        {
            get { return _jobNumber; }
            set { this.Set(ref _jobNumber, value); }
        }

        /// <summary>
        /// the ID of the price that we will use for this price instead of one specific to the bid. . That otherprice has to be on the same job, obviously (or we'd create a yuuuuuge mess). And it's not permanent,
        /// we can still go back to using the bid-spceific one. 
        /// </summary>
        public string jobPriceId
        {
            get { return _jobPriceId; }
            set { this.Set(ref _jobPriceId, value); }
        }

        /// <summary>
        /// The price number of the other price we'll use instead of this bid's price. Just for ease of use. 
        /// </summary>
        public string jobPriceNumber
        {
            get { return _jobPriceNumber; }
            set { this.Set(ref _jobPriceNumber, value); }

        }

        /// <summary>
        /// Built each time from the job number and price number, and not stored.
        /// </summary>
        [JsonIgnore]
        public string Label => BidJobLink.Label(jobNumber, jobPriceNumber, null)!;
    }
}
