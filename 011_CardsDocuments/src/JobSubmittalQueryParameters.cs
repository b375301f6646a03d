namespace Cards.Documents
{
    /// <summary>
    /// Submittal filter settings; JobSubmittalQueryParametersEx turns them into query clauses.
    /// </summary>
    public class JobSubmittalQueryParameters : QueryParameters
    {
        public string Search { get; set; }

        public string JobNumber { get; set; }

        public string SentBy { get; set; }

        public string Description { get; set; }

        public string Notes { get; set; }

        public SubmittalStatus? Status { get; set; }

        public DateRange? Date { get; set; }
    }
}
