/*
 * Pairs a CardsReport with its info, name and new flag for JSON. The report object and data
 * builder are left out of serialization. Dispose releases the report and clears Info, after which
 * Id returns null.
 */
using Cards.Documents;
using Cards.Reports.Core;
using System.Text.Json.Serialization;

namespace Cards.Reports;
public class DxReport : IDisposable
{
    [JsonIgnore]
    public CardsReport Report { get; set; }
    public DxReportInfo Info { get; set; }
    public bool IsNew { get; set; } = true;
    public string Name { get; set; }
    public string Id => Info?.Id;

    public void Dispose()
    {
        Report?.Dispose();
        Info = null;
    }

    [JsonIgnore]
    internal ReportDataBuilder builder = new ReportDataBuilder();
}
