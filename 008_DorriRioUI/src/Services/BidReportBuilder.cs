using Cards.Documents;

using Calteto.Repository;

namespace Dorririo.UI.Services;

/// <summary>The stored layout of each bid report kind is named after the kind.</summary>
public static class BidReportNames
{
    public static string LayoutName(BidReportKind kind) => kind.ToString();
}

/// <summary>The data sources a bid report layout binds to, and the name its PDF is saved under.</summary>
public static class BidReportBuilder
{
    /// <summary>
    /// The summary binds the bid's summary rows ("Bid") and its active prices ("Prices"); the other
    /// kinds bind the bid itself. The company, when given, is added as "Company".
    /// </summary>
    public static IEnumerable<(string Source, object? Data)> GetDataSources(
        BidReportKind kind, IBid bid, ILocator locator, bool hideZeroLinesOnSummary, Company? company)
    {
        var sources = new List<(string Source, object? Data)>();
        if (kind == BidReportKind.Summary)
        {
            var (summary, prices) = bid.GetSummaryData(hideZeroLinesOnSummary, locator);
            sources.Add(("Bid", summary));
            sources.Add(("Prices", prices.ToList()));
        }
        else
        {
            sources.Add(("Bid", bid));
        }
        if (company is not null)
            sources.Add(("Company", company));
        return sources;
    }

    /// <summary>The bid's file name (number and revision) followed by the kind, e.g. "B1001A Proposal.pdf".</summary>
    public static string FileName(BidReportKind kind, IBid bid) => $"{bid.FileName()} {kind}.pdf";
}
