namespace Cards.Documents
{
    /// <summary>
    /// Submittal search filters; empty text, a null status and a range without value add no clause
    /// (JobSubmittalQueryParametersEx.AddSubmittalParameters).
    /// </summary>
    public class JobSubmittalQueryParameters : QueryParameters
    {
        public string? Search { get; set; }
        public string? JobNumber { get; set; }
        public string? SentBy { get; set; }
        public string? Description { get; set; }
        public string? Notes { get; set; }
        public SubmittalStatus? Status { get; set; }
        public DateRange? Date { get; set; }
    }
}
