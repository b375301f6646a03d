/*
 * Filter set for a job price search, held in plain auto-properties that bypass the base Set.
 * Execute is true when any filter is set. ClearParameters sets Active to false and the rest to
 * null, and FilterString summarises whichever filters are set.
 */
using System.Text.Json.Serialization;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents
{
    public class JobPriceQueryParamenters : QueryParameters
    {
        public bool Active { get; set; }

        public DateRange Date { get; set; }

        public string Detailer { get; set; }

        public string BidNumber { get; set; }

        public JobStatus? Status { get; set; }

        /// <summary>
        /// Computed from the other properties on every read, so it is kept out of JSON.
        /// </summary>
        [JsonIgnore]
        public override bool Execute
        {
            get
            {
                return
                    Active ||
                    Date.NotEmpty() ||
                    Status != null ||
                    Detailer.NotEmpty() ||
                    BidNumber.NotEmpty();
            }
        }

        /// <summary>
        /// Clears and resets the QueryParameters back to the default settings
        /// </summary>
        public void ClearParameters()
        {
            Active = false;
            // The range is replaced by null rather than cleared, so any other holder of the old
            // DateRange keeps its values.
            Date = null;

            Detailer = null;
            BidNumber = null;
            Status = null;
        }

        /// <summary>
        /// returns a string representing the current set of filters taken from the QueryParameters
        /// </summary>
        public string FilterString()
        {
            var val = new FilterString();

            val.AddBool(Active, nameof(Active));
            val.AddDate(Date, nameof(Date));
            val.AddEnum(Status, nameof(Status));
            val.Add(Detailer, nameof(Detailer));
            val.Add(BidNumber, nameof(BidNumber));

            return val.ToString();
        }
    }
}
