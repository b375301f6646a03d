// Stand-in for DevExpress.XtraReports.UI.XtraReportBase and XtraReport (DevExpress Reporting): a report
// keeps the layout XML it is given, builds its band and control tree from it, and prints its data as
// plain lines (PrintingDocument), one per row, which ExportToPdfAsync and PrintAsync put on paper.
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Linq;
using DevExpress.DataAccess.ObjectBinding;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.Parameters;

namespace DevExpress.XtraReports.UI;

public class XtraReportBase : Band
{
    private object? _currentRow;

    public object? DataSource { get; set; }

    public string DataMember { get; set; } = string.Empty;

    /// <summary>The row being printed, or null outside printing.</summary>
    public object? GetCurrentRow() => _currentRow;

    /// <summary>
    /// Prints the bands: the others once, then per row the detail bands, their subreports and the
    /// detail report bands by Level, each on the rows its DataMember names in the current row.
    /// </summary>
    internal void PrintRows(object? data, string member, PrintingDocument document, int depth)
    {
        var bands = Controls.OfType<Band>().ToList();
        foreach (var band in bands.Where(b => b is not XtraReportBase && !b.IsDetail))
        {
            PrintBand(band, document, depth);
        }

        foreach (var row in Rows(data, member))
        {
            _currentRow = row;
            document.AddRow(depth, row);
            foreach (var band in bands.Where(b => b.IsDetail))
            {
                PrintBand(band, document, depth);
            }
            foreach (var detail in bands.OfType<DetailReportBand>().OrderBy(d => d.Level))
            {
                if (!detail.RaiseBeforePrint()) continue;
                var source = detail.DataSource is { } own ? Unwrap(own) : row;
                var relative = detail.DataSource is null ? Relative(detail.DataMember, member) : detail.DataMember;
                detail.PrintRows(source, relative, document, depth + 1);
                detail.RaiseAfterPrint();
            }
        }
        _currentRow = null;
    }

    private static void PrintBand(Band band, PrintingDocument document, int depth)
    {
        if (!band.RaiseBeforePrint()) return;
        foreach (var subreport in band.AllControls<XRSubreport>().ToList())
        {
            // Nested subreports belong to the report their ReportSource prints.
            if (!subreport.RaiseBeforePrint()) continue;
            // A guard against subreports that print their own parent without end.
            if (subreport.ReportSource is { } report && depth < 32)
            {
                report.Print(document, depth + 1);
            }
            subreport.RaiseAfterPrint();
        }
        band.RaiseAfterPrint();
    }

    internal static object? Unwrap(object? data) => data is ObjectDataSource ods ? ods.DataSource : data;

    /// <summary>A detail member such as "Bid.Profits" under a report on "Bid" reads "Profits" of the row.</summary>
    private static string Relative(string member, string parent) =>
        parent.Length > 0 && member.StartsWith(parent + ".", StringComparison.Ordinal) ? member[(parent.Length + 1)..] : member;

    private static IEnumerable<object> Rows(object? data, string member)
    {
        foreach (var part in member.Split('.', StringSplitOptions.RemoveEmptyEntries))
        {
            if (data is null || data is IEnumerable and not string) break;
            data = data.GetType().GetProperty(part)?.GetValue(data);
        }
        return data switch
        {
            null or Type => [],
            string s => [s],
            IEnumerable items => items.Cast<object>().Where(i => i != null),
            _ => [data],
        };
    }
}

public class XtraReport : XtraReportBase, IReport, IDisposable
{
    private XDocument? _layout;
    private PrintingDocument? _document;

    public XtraReport() => ControlType = GetType().FullName!;

    public ParameterCollection Parameters { get; } = [];

    public ComponentCollection ComponentStorage { get; } = [];

    public bool RequestParameters { get; set; } = true;

    public bool ShowPreviewMarginLines { get; set; } = true;

    public event EventHandler? ParametersRequestSubmit;

    /// <summary>The printed document of the last CreateDocument, or null before it.</summary>
    public PrintingDocument? Document => _document;

    protected virtual void BeforeReportPrint()
    {
    }

    protected virtual void AfterReportPrint()
    {
    }

    public void LoadLayoutFromXml(Stream stream) => LoadLayoutFromXml(stream, false);

    /// <summary>
    /// Reads the layout and rebuilds bands, controls, parameters and stored data sources from it;
    /// keepDataSources keeps the data sources set before.
    /// </summary>
    public void LoadLayoutFromXml(Stream stream, bool keepDataSources)
    {
        var layout = XDocument.Load(stream);
        var root = layout.Root;
        if (root?.Attribute("ControlType") is null)
        {
            throw new InvalidDataException("The XML is not a report layout: its root has no ControlType.");
        }
        var controls = LayoutXml.ReadControls(root).ToList();
        _layout = layout;
        _document = null;
        Controls.Clear();
        foreach (var control in controls) Controls.Add(control);
        Name = (string?)root.Attribute("Name") ?? Name;
        DataMember = (string?)root.Attribute("DataMember") ?? string.Empty;
        Parameters.Clear();
        foreach (var parameter in LayoutXml.ReadParameters(root)) Parameters.Add(parameter);
        if (!keepDataSources)
        {
            DataSource = null;
            ComponentStorage.Clear();
            foreach (var source in LayoutXml.ReadDataSources(root)) ComponentStorage.Add(source);
        }
    }

    public void SaveLayoutToXml(Stream stream) => Layout().Save(stream);

    public void SaveLayoutToXml(string path)
    {
        using var file = File.Create(path);
        SaveLayoutToXml(file);
    }

    /// <summary>The layout given last, or an empty one named after this report.</summary>
    private XDocument Layout() => _layout ?? new XDocument(
        new XElement("ReportLayout",
            new XAttribute("ControlType", ControlType),
            new XAttribute("Name", Name),
            new XElement("Bands")));

    /// <summary>Prints the report into a new document; it is built at once either way.</summary>
    public void CreateDocument(bool buildInBackground = false)
    {
        var document = new PrintingDocument(Name);
        Print(document, 0);
        _document = document;
    }

    internal void Print(PrintingDocument document, int depth)
    {
        BeforeReportPrint();
        try
        {
            PrintRows(ReportData(), DataMember, document, depth);
        }
        finally
        {
            AfterReportPrint();
        }
    }

    /// <summary>The report's DataSource, else the first data source in the component storage.</summary>
    private object? ReportData() =>
        DataSource is { } data ? Unwrap(data) : ComponentStorage.OfType<ObjectDataSource>().FirstOrDefault()?.DataSource;

    public async Task ExportToPdfAsync(string path)
    {
        await using var file = File.Create(path);
        await ExportToPdfAsync(file);
    }

    public async Task ExportToPdfAsync(Stream stream)
    {
        if (_document is null) CreateDocument();
        var pdf = _document!.ToPdf();
        await stream.WriteAsync(pdf);
    }

    /// <summary>Hands the document, as a PDF file, to the system's print command.</summary>
    public async Task PrintAsync()
    {
        var path = Path.Combine(Path.GetTempPath(), $"{(Name.Length > 0 ? Name : "Report")}-{Guid.NewGuid():N}.pdf");
        await ExportToPdfAsync(path);
        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true, Verb = "print" });
    }

    public void Dispose()
    {
        _document = null;
        foreach (var component in ComponentStorage) component.Dispose();
        GC.SuppressFinalize(this);
    }
}

public class ComponentCollection : System.Collections.ObjectModel.Collection<IComponent>
{
    public void AddRange(IComponent[] components)
    {
        foreach (var component in components) Add(component);
    }
}
