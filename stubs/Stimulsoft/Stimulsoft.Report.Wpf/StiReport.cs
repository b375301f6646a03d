// Stand-in for Stimulsoft.Report.StiReport (Stimulsoft Reports.Wpf): a report template kept as the JSON it
// is given, the business objects registered on it, and a render of those objects as plain lines, one per
// row and column set, which is previewed, printed, exported to PDF or designed in WPF. As no licence key
// is ever accepted, every render starts with the unlicensed watermark line.
using System.Collections;
using System.IO;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Stimulsoft.Client.Designer;
using Stimulsoft.Report.Dictionary;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace Stimulsoft.Report;

public class StiBusinessObjectsStore : Dictionary<string, object?>
{
}

public class StiReport : IDisposable
{
    public const string UnlicensedWatermark = "Unlicensed report (Stimulsoft stand-in)";

    private JsonObject _template = [];

    public StiReport() => Dictionary = new StiDictionary(this);

    public string ReportName { get; set; } = string.Empty;

    public string[] ReferencedAssemblies { get; set; } = [];

    public StiBusinessObjectsStore BusinessObjectsStore { get; } = [];

    public StiDictionary Dictionary { get; }

    /// <summary>The lines of the last render, or null before RenderWithWpf.</summary>
    public IReadOnlyList<string>? RenderedLines { get; private set; }

    public void LoadFromJson(string json)
    {
        _template = JsonNode.Parse(json) as JsonObject ?? throw new JsonException("A report template is a JSON object.");
        ReportName = (string?)_template["ReportName"] ?? ReportName;
        ReferencedAssemblies = _template["ReferencedAssemblies"]?.AsArray().Select(n => (string?)n).OfType<string>().ToArray() ?? [];
        RenderedLines = null;
    }

    public string SaveToJsonString()
    {
        _template["ReportName"] = ReportName;
        _template["ReferencedAssemblies"] = new JsonArray(ReferencedAssemblies.Select(a => (JsonNode?)a).ToArray());
        return _template.ToJsonString(new JsonSerializerOptions { WriteIndented = true });
    }

    /// <summary>Writes the template to a file.</summary>
    public void Save(string path) => File.WriteAllText(path, SaveToJsonString());

    public void RegBusinessObject(string name, object value) => RegBusinessObject(name, value, false);

    /// <summary>Registers (or replaces) a business object; synchronize also refreshes the dictionary.</summary>
    public void RegBusinessObject(string name, object value, bool synchronize)
    {
        BusinessObjectsStore[name] = value;
        if (synchronize) Dictionary.SynchronizeBusinessObjects();
    }

    /// <summary>A template here holds no script, so compiling only drops the last render: the next one reads the data anew.</summary>
    public void Compile() => RenderedLines = null;

    public void Render(bool showProgress) => RenderWithWpf(showProgress);

    /// <summary>Renders every business object, in the order registered, with the dictionary's columns.</summary>
    public void RenderWithWpf(bool showProgress)
    {
        var lines = new List<string> { UnlicensedWatermark };
        if (ReportName.Length > 0) lines.Add(ReportName);
        foreach (var (name, value) in BusinessObjectsStore)
        {
            lines.Add(name);
            var columns = Dictionary.BusinessObjects.TryGetValue(name, out var c) ? c : [];
            var rows = value is IEnumerable items and not string ? items.Cast<object?>() : [value];
            foreach (var row in rows.Where(r => r != null))
            {
                lines.Add("  " + Line(row!, columns));
            }
        }
        RenderedLines = lines;
    }

    private static string Line(object row, IReadOnlyList<string> columns)
    {
        if (StiDictionary.IsSimple(row.GetType()) || columns.Count == 0) return Format(row);
        return string.Join("; ", columns.Select(c => (c, Value: Read(row, c))).Where(v => v.Value != null).Select(v => $"{v.c}: {Format(v.Value!)}"));
    }

    private static object? Read(object row, string path)
    {
        object? value = row;
        foreach (var part in path.Split('.'))
        {
            try
            {
                value = value?.GetType().GetProperty(part)?.GetValue(value);
            }
            catch (System.Reflection.TargetInvocationException)
            {
                return null;
            }
        }
        return value;
    }

    private static string Format(object value) => value switch
    {
        DateTime d => d.ToString(d.TimeOfDay == TimeSpan.Zero ? "d" : "g", CultureInfo.CurrentCulture),
        IFormattable f => f.ToString(null, CultureInfo.CurrentCulture),
        _ => value.ToString() ?? string.Empty,
    };

    private IReadOnlyList<string> Rendered()
    {
        if (RenderedLines is null) RenderWithWpf(false);
        return RenderedLines!;
    }

    /// <summary>Prints the rendered lines on the printer the user picks.</summary>
    public void PrintWithWpf()
    {
        var dialog = new PrintDialog();
        if (dialog.ShowDialog() != true) return;
        var document = new FlowDocument { PagePadding = new Thickness(48), ColumnWidth = double.PositiveInfinity };
        foreach (var line in Rendered()) document.Blocks.Add(new Paragraph(new Run(line)) { Margin = new Thickness(0) });
        dialog.PrintDocument(((IDocumentPaginatorSource)document).DocumentPaginator, ReportName.Length > 0 ? ReportName : "Report");
    }

    public void ExportDocument(StiExportFormat format, string path)
    {
        File.WriteAllBytes(path, Pdf(Rendered()));
    }

    /// <summary>Opens the designer on this report; modal waits until it is closed.</summary>
    public void DesignV2WithWpf(bool modal)
    {
        var window = new Window
        {
            Title = ReportName.Length > 0 ? ReportName : "Report designer",
            Content = new StiDesignerControl { Report = this },
            Width = 900,
            Height = 700,
        };
        if (modal) window.ShowDialog();
        else window.Show();
    }

    public void Dispose()
    {
        BusinessObjectsStore.Clear();
        RenderedLines = null;
        GC.SuppressFinalize(this);
    }

    /// <summary>The lines on A4 pages in the standard Helvetica font.</summary>
    private static byte[] Pdf(IEnumerable<string> lines)
    {
        var builder = new PdfDocumentBuilder();
        var font = builder.AddStandard14Font(Standard14Font.Helvetica);
        var page = builder.AddPage(PageSize.A4);
        var top = page.PageSize.Height - 40;
        var y = top;
        foreach (var line in lines)
        {
            if (y < 40)
            {
                page = builder.AddPage(PageSize.A4);
                y = top;
            }
            // The standard font has the Latin-1 letters only.
            var text = new string(line.Select(c => c >= ' ' && c <= '\u00ff' ? c : '?').ToArray());
            if (text.Trim().Length > 0) page.AddText(text, 10, new PdfPoint(40, y), font);
            y -= 13;
        }
        return builder.Build();
    }
}
