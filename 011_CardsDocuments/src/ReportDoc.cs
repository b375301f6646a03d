/*
 * Keeps a report definition as a parsed JsonDocument next to its name, class, group and loading
 * mode, and moves it to and from raw JSON text. Clone builds a document with a new id and rebuilds
 * the report from its raw text.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Cards.Documents.Interfaces;
using Calteto.Repository;

namespace Cards.Documents;

public class ReportDoc : TDocument, IReportDoc
{
    public string Name { get; set; }

    public string ReportClass { get; set; }

    public string ReportGroup { get; set; }

    /// <summary>
    /// Written as the enum member's name instead of its number; new documents start as Manual.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ReportLoadingType ReportLoading { get; set; } = ReportLoadingType.Manual;

    public JsonDocument Report { get; set; }

    public void SetReport(string json)
    {
        // JsonDocument.Parse throws JsonException on malformed text, and Report is then left as it
        // was.
        Report = JsonDocument.Parse(json);
    }

    public string GetJsonReportString()
    {
        // With no report this gives an empty string.
        return Report?.RootElement.GetRawText() ?? "";
    }

    public ReportDoc Clone()
    {
        var rptDoc = new ReportDoc();
        rptDoc.SetNewId();
        rptDoc.Name = Name;
        rptDoc.ReportClass = ReportClass;
        // Going through the raw text gives the copy its own parsed JsonDocument instead of sharing
        // this one's.
        if (Report != null)
            rptDoc.SetReport(GetJsonReportString());
        return rptDoc;
    }
}
