using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cards.Documents;
using DevExpress.DataAccess.ObjectBinding;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace Cards.Reports.Core;

public class CardsReport : XtraReport
{
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string SubReportName { get; set; } = string.Empty;

    // BeforeReportPrint may re-enter, so only the first entry opens the
    // presentation state and AfterReportPrint closes it.
    private int _htmlPresentation;

    protected override void BeforeReportPrint()
    {
        // The counter is reset to 0 in a single step, so a single Leave balances any number of
        // Enters.
        if (_htmlPresentation++ == 0)
        {
            ScopeMarkup.EnterReportHtml();
        }

        base.BeforeReportPrint();

        ReportScopeHtml.Attach(this);

        // Wire every subreport once, at the root, to handle within its own
        // `BeforePrint` event.
        foreach (var subreport in AllControls<XRSubreport>())
        {
            // Removed first, so a report printed more than once keeps a single handler.
            subreport.BeforePrint -= SubReport_BeforePrint;
            subreport.BeforePrint += SubReport_BeforePrint;
        }
    }

    protected override void AfterReportPrint()
    {
        // Close the presentation state so it can't leak into later host rendering.
        EndHtmlPresentation();
        base.AfterReportPrint();
    }

    private void EndHtmlPresentation()
    {
        if (_htmlPresentation <= 0)
        {
            return;
        }

        _htmlPresentation = 0;
        ScopeMarkup.LeaveReportHtml();
    }

    private void SubReport_BeforePrint(object sender, CancelEventArgs e)
    {
        if (sender is not XRSubreport subreport)
        {
            return;
        }

        // Binds the band scope hooks for the subreport's own report before it prints.
        ReportScopeHtml.Attach(subreport.ReportSource);

        foreach (var innerSubreport in subreport.ReportSource?.AllControls<XRSubreport>() ?? [])
        {
            // Nested subreports are wired on demand as their parent prints, because the root only
            // sees its own controls.
            innerSubreport.BeforePrint -= SubReport_BeforePrint;
            innerSubreport.BeforePrint += SubReport_BeforePrint;
            // So a `_self` subreport renders the same report as its parent.
            if (innerSubreport.Name.EndsWith("_self"))
            {
                innerSubreport.ReportSource = subreport.ReportSource;
            }
        }

        // Feed data tree-style for reports that are embedded into others, by
        // setting the subreport's datasource to the children of the current row.
        if (GetCurrentRow() is IHaveChildren detailChild)
        {
            subreport.SetDataSource("Data", detailChild.Children);
            return;
        }

        // Subreports within a detail report take the children of that
        // detail report's current row.
        if (subreport.GetParent<DetailReportBand>() is { } band &&
            band.GetCurrentRow() is IHaveChildren parent)
        {
            subreport.SetDataSource("Data", parent.Children);
        }
    }
}

internal static class ReportControlExtensions
{
    /// <summary>
    /// Wraps the data in a fresh ObjectDataSource each time, which replaces any source the
    /// subreport's report already had.
    /// </summary>
    public static void SetDataSource(this XRSubreport srpt, string name, System.Collections.IEnumerable data) =>
        srpt.ReportSource.DataSource = new ObjectDataSource { Name = name, DataSource = data };
}

public class ReportDataBuilder
{
    private readonly Dictionary<string, object?> _data = [];
    private readonly Dictionary<string, object?> _parameters = [];

    public void Add(string name, object? data) => _data[name] = data;

    public void AddParameter(string name, object? data) => _parameters[name] = data;

    private IList<ObjectDataSource> BuildSources()
    {
        var list = new List<ObjectDataSource>();
        foreach (var pair in _data)
        {
            var obj = new ObjectDataSource { Name = pair.Key, DataSource = pair.Value };
            // Fill loads the schema from the object so the layout bindings can resolve member
            // names.
            obj.Fill();
            list.Add(obj);
        }
        return list;
    }

    public IEnumerable<(string Source, IComponent Storage)> Build() =>
        BuildSources().Select(obj => (obj.Name, (IComponent)obj));

    public void SetParameters(CardsReport report)
    {
        foreach (var pair in _parameters)
        {
            var existing = report.Parameters[pair.Key];
            if (existing != null)
            {
                existing.Value = pair.Value;
            }
            else
            {
                report.Parameters.Add(new Parameter { Name = pair.Key, Value = pair.Value });
            }
        }
        // When set to true after the report has been prepared, subsequent repeated document preparation
        // (i.e. for viewer scrolling) will request the parameters unnecessarily.
        report.RequestParameters = false;
        report.ShowPreviewMarginLines = false;
    }
}

public static class DxReportRenderer
{
    public static CardsReport BuildReport(Stream layoutStream, IEnumerable<(string Source, object? Data)> sources)
    {
        // Materialized once, because the sources are enumerated twice and the deserializing query
        // would otherwise run again.
        var sourcesList = sources as IList<(string Source, object? Data)> ?? sources.ToList();

        var report = new CardsReport();
        report.LoadLayoutFromXml(layoutStream, false);
        // The bond upgrade runs only for summary data, and it runs before data sources are
        // applied, since a reload would discard them.
        if (sourcesList.Any(s => BidSummaryBondLayout.IsSummaryData(s.Data)))
        {
            BidSummaryBondLayout.Ensure(report);
        }

        // The scope covers data filling and parameter setup only; it ends when the method returns.
        using var scope = ScopeMarkup.BeginReportHtml();

        var builder = new ReportDataBuilder();
        foreach (var (name, data) in sourcesList)
        {
            builder.Add(name, data);
        }

        ApplyDataSources(report, builder.Build());
        builder.SetParameters(report);

        return report;
    }

    public static CardsReport BuildReport(Stream layoutStream, RenderBidReportRequest request)
    {
        var sources = request.DataSources.Select(payload =>
        {
            var obj = ReportPayloadSerializer.Deserialize(payload)
                ?? throw new InvalidOperationException($"Could not deserialize report data source '{payload.Name}'.");
            return (payload.Name, (object?)obj);
        });
        return BuildReport(layoutStream, sources);
    }

    public static async Task<byte[]> RenderPdfAsync(Stream layoutStream, RenderBidReportRequest request)
    {
        // Build and export inside the report HTML scope.
        using var scope = ScopeMarkup.BeginReportHtml();
        var report = BuildReport(layoutStream, request);
        // Built in the background and then awaited through the export, so export sees the complete
        // document.
        report.CreateDocument(buildInBackground: true);
        using var ms = new MemoryStream();
        await report.ExportToPdfAsync(ms);
        return ms.ToArray();
    }

    public static async Task<byte[]> ExportPdfAsync(CardsReport report)
    {
        // Build and export inside the report HTML scope.
        using var scope = ScopeMarkup.BeginReportHtml();
        report.CreateDocument(buildInBackground: true);
        using var ms = new MemoryStream();
        await report.ExportToPdfAsync(ms);
        return ms.ToArray();
    }

    private static void ApplyDataSources(CardsReport report, IEnumerable<(string Source, IComponent Storage)> source)
    {
        var list = source.ToList();
        // A layout without components simply gets all the built sources.
        if (report.ComponentStorage.Count == 0)
        {
            report.ComponentStorage.AddRange(list.Select(s => s.Storage).ToArray());
            return;
        }

        // Source components already registered in the DX `ComponentStorage`
        // (from the layout XML) won't have any data set.
        foreach (var src in list)
        {
            if (src.Storage is not ObjectDataSource cls)
            {
                continue;
            }

            // Sources the layout already registers are refreshed rather than added again.
            if (report.ComponentStorage.OfType<ObjectDataSource>().FirstOrDefault(c => c.Name == src.Source) is { } obj)
            {
                obj.DataSource = cls.DataSource;
                obj.Fill();
                continue;
            }

            report.ComponentStorage.Add(cls);
        }
    }
}
