namespace Cards.Documents
{
    /// <summary>
    /// A bid report to render as PDF: the layout name and the data sources it binds to, each sent
    /// as JSON with the name of its type (see ReportPayloadSerializer).
    /// </summary>
    public class RenderBidReportRequest
    {
        public string ReportName { get; set; }
        public List<ReportDataSourcePayload> DataSources { get; set; } = new();
    }

    /// <summary>
    /// One named data source of a report request.
    /// </summary>
    public class ReportDataSourcePayload
    {
        public string Name { get; set; }
        /// <summary>
        /// Assembly-qualified name of the data's type.
        /// </summary>
        public string TypeName { get; set; }
        public string Json { get; set; }
    }
}
