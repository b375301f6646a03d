/*
 * Wraps a stored report definition so the rest of the program can set its parameters, check them
 * and open it in several ways. Callers build a ReportSelectorModel from a ReportInfo, chain the
 * extension methods to add typed parameters and a display name, and supply a LoadData callback.
 * Design, Preview, Print and SaveToPdf each first await PrepareReport, which runs LoadData with
 * the parameters alongside loading the report document, then records skipped rows.
 */
using Cards.Documents;
using Cards.Reports;
using Cards.Services;
using Calteto.Repository;
using Calteto.Tools;
using Calteto.Documents;
using System.ComponentModel;
namespace DorriRio.ReportView;
public static class IReportSelectorEX
{
    public static IReportSelector AddNumberParameter(this IReportSelector rpt, string name, double value)
    {
        rpt.AddParameter(ReportParameterType.NUMBER, name, value);
        return rpt;
    }

    public static IReportSelector AddIntegerParameter(this IReportSelector rpt, string name, int value)
    {
        rpt.AddParameter(ReportParameterType.INTEGER, name, value);
        return rpt;
    }

    public static IReportSelector AddDateParameter(this IReportSelector rpt, string name, DateTime value)
    {
        rpt.AddParameter(ReportParameterType.DATE, name, value);
        return rpt;
    }

    public static IReportSelector AddDateRangeParameter(this IReportSelector rpt, string name, DateRange value)
    {
        rpt.AddParameter(ReportParameterType.DATERANGE, name, value);
        return rpt;
    }
    public static IReportSelector AddStringParameter(this IReportSelector rpt, string name, string value)
    {
        rpt.AddParameter(ReportParameterType.TEXT, name, value);
        return rpt;
    }

    /// <summary>
    /// Returns the value of the first parameter whose label matches exactly; with no match, or a
    /// match whose value is null, the result is null, and later duplicates are ignored.
    /// </summary>
    public static object? ValueOf(this IEnumerable<ReportParameter> parameters, string label)
    {
        return (parameters.FirstOrDefault(p => p.Label == label))?.Value;
    }

    public static IReportSelector Display(this IReportSelector rpt, string name)
    {
        rpt.DisplayName = name;
        return rpt;
    }
}
public class ReportParameter: PropertyChangedBase
{
    /// <summary>
    /// Type and label are fixed at construction; only Value changes afterwards, through Set, so a
    /// bound editor can update it.
    /// </summary>
    public ReportParameter(ReportParameterType type, string label, object? defaultvalue)
    {
        ParameterType = type;
        Label = label;
        Value = defaultvalue;
    }
    public ReportParameterType ParameterType { get; }
    private object? _value;
    public object? Value
    {
        get { return _value; }
        set { Set(ref _value, value); }
    }
    public string Label { get; }
}
public class ReportSelectorModel : PropertyChangedBase, IReportSelector
{
    private ReportAdv _rpt;
    private string _displayName;
    public Task<ReportInfo> Copy()
    {
        return _rpt.Copy();
    }
    private ReportInfo? _info;
    public ReportInfo? ReportInfo
    {
        get { return _info; }
    }

    private string _reportGroup;
    public ReportSelectorModel(ReportInfo info, ILocator loc)
    {
        Locator = loc;
        _rpt = new ReportAdv(info, loc);
        _info = info;
        _displayName = info.Name;
        _reportGroup = info.ReportGroup;
    }
    private ILocator Locator { get; init; }
    public int ReleaseCache()
    {
        return _rpt.ReleaseCache();
    }
    public Func<ReportAdv, IEnumerable<ReportParameter>, Task>? LoadData { get; set; }
    private List<ReportParameter> _parameters = new List<ReportParameter>();
    public IEnumerable<ReportParameter> Parameters
    {
        get { return _parameters; }
    }
    public string DisplayName
    {
        get { return _displayName; }
        set { Set(ref _displayName, value); }
    }
    public string ReportGroup
    {
        get { return _reportGroup; }
        set { Set(ref _reportGroup, value); }
    }
    /// <summary>
    /// Adding a label twice keeps both entries, and ValueOf then reads only the first.
    /// </summary>
    public void AddParameter(ReportParameterType type, string name, object? value)
    {
        _parameters.Add(new ReportParameter(type, name, value));
    }

    /// <summary>Why this report can't be opened that way (a required parameter unset), or null.</summary>
    public string? MissingParametersMessage(ReportOpenKind kind) =>
        MainMenuReportParameters.MissingMessage(kind, ReportGroup, Parameters.ValueOf);

    public async Task Design()
    {
        var rpt = await PrepareReport();
        rpt.Design();
    }

    public async Task<ReportAdv> PrepareReport()
    {
        // Scoped inspector for this preparation: rows the report's data loading
        // cannot read are skipped and counted here, and a warning is sent if any were.
        using var unreadable = UnreadableRowScope.Begin();

        // The data load and the document load run at the same time; WhenAll waits for both and
        // rethrows if either fails, and then SkippedRows and the warning below are not updated.
        var dataLoad = ReportService.StartDataLoad<ReportAdv, IEnumerable<ReportParameter>>(LoadData, _rpt, Parameters);
        var rptLoad = _rpt.LoadReportDoc();
        await Task.WhenAll(dataLoad, rptLoad);

        SkippedRows = unreadable.Skipped;
        // The warning is sent only when the scope produced one and Messenger is set; with no
        // Messenger it is dropped.
        if (unreadable.ReportWarning is { } skipWarning)
            Messenger?.Send(new StatusUpdateMessage { Description = $"WARNING: {DisplayName}: {skipWarning}", Duration = TimeSpan.FromSeconds(30), Error = true });
        // Always the ReportAdv created in the constructor, so every output method works on that
        // one object.
        return _rpt;
    }

    /// <summary>
    /// Rows skipped by report data loading because they could not be read.
    /// Reset on each report run; 0 for a clean report.
    /// </summary>
    public int SkippedRows { get; private set; }
    public TMessenger? Messenger {get; set;}
    public async Task Preview(TMessenger caller, string ?title=null)
    {
        // Unlike Design, Print and SaveToPdf, Preview catches any failure, including one from
        // PrepareReport, and passes it to the locator instead of throwing.
        try
         {
            ReportAdv rpt = await PrepareReport();
            rpt.Preview(caller, title ?? DisplayName);
        }
        catch(Exception ex)
        {
            Locator.SendError(ex);
        }
    }
    public async Task Print()
    {
        var rpt = await PrepareReport();
        rpt.PrintAndRelease();
    }
    public async Task SaveToPdf(string title, string? path = null)
    {
        var rpt = await PrepareReport();
        rpt.SaveToPdfAndRelease(title, path);
    }
    /// <summary>
    /// The display name and ReportInfo name change before the awaited rename, so they already hold
    /// the new name if that rename throws.
    /// </summary>
    public async Task Rename(string reportName)
    {
        DisplayName = reportName;
        if (_info != null)
        {
            _info.Name = reportName;
        }
        await _rpt.Rename(reportName);
    }
}
