/*
 * Loads report definitions from the report query service and turns load failures into text a user
 * can read. ReportInfo is the slim shape returned for reports marked for automatic loading, built
 * from a query that selects only five fields. LoadFailureMessage and UnreadableReportsWarning
 * supply the messages a caller shows when such loads fail or skip entries.
 */
using Cards.Documents;
using Cards.Documents.Authorization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Calteto.Repository;

namespace Cards.Services;

public class ReportInfo
{
    [JsonPropertyName("id")]
    public string? Id { get; set; }
    public string? Name { get; set; }
    public string? ReportClass { get; set; }
    public string? ReportGroup { get; set; }
    /// <summary>
    /// ReportLoading is read and written as its enum name, and it defaults to Manual when absent.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ReportLoadingType ReportLoading { get; set; } = ReportLoadingType.Manual;
}

public class ReportService : QueryService<ReportDoc>
{
    public ReportService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc)
    {
    }

    public async Task<IEnumerable<ReportDoc>> LoadReportClass(string rptClass)
    {
        var Q = Query().Add("ReportClass", rptClass);
        return await Q.Execute<ReportDoc>();
    }

    public async Task<IEnumerable<ReportInfo>> LoadAutomaticReports()
    {
        var Q = AutomaticReportsQuery();
        return await DynamicQueryOrThrow<ReportDoc, ReportInfo>(Q);
    }

    /// <summary>
    /// HTTP failures append the display text from HttpUserMessage, unreadable data gets its own
    /// wording, and any other exception gets the general message.
    /// </summary>
    public static string LoadFailureMessage(Exception ex) => ex switch
    {
        HttpRequestException http => "Reports could not be loaded. " + HttpUserMessage.ForDisplay(http),
        InvalidDataException => "Reports could not be loaded. The server returned reports this version could not read.",
        _ => "Reports could not be loaded."
    };

    /// <summary>
    /// Zero or a negative count gives null, meaning no warning is shown. A count of 1 uses the
    /// singular wording.
    /// </summary>
    public static string UnreadableReportsWarning(int skipped) => skipped switch
    {
        <= 0 => null,
        1 => "1 report couldn't be read and was left out of this list.",
        var count => $"{count} reports couldn't be read and were left out of this list."
    };

    /// <summary>
    /// A null loader gives an already completed task. A null report is passed to the loader as it
    /// is.
    /// </summary>
    public static Task StartDataLoad<TReport, TParameters>(Func<TReport, TParameters, Task> loader, TReport? report,
        TParameters parameters)
        => loader?.Invoke(report!, parameters) ?? Task.CompletedTask;

    public DynamicQueryParameters<ReportDoc> AutomaticReportsQuery()
    {
        return Query()
            .Add("ReportLoading", ReportLoadingType.Automatic.ToString())
            .Select(nameof(ReportDoc.Id), nameof(ReportDoc.Name), nameof(ReportDoc.ReportClass),
                nameof(ReportDoc.ReportGroup), nameof(ReportDoc.ReportLoading));
    }
}
