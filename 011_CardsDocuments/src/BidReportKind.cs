namespace Cards.Documents;

/// <summary>Progress-report variants; each maps to a fixed .repx under <see cref="DorriRio.BidReports.BidReportAssets"/>.</summary>
public enum BidReportKind
{
    /// <summary>
    /// These values are explicit, so reordering the members keeps the stored numbers.
    /// </summary>
    Proposal = 0,
    Summary = 1,
    Takeoff = 2,
    Breakdown = 3
}
