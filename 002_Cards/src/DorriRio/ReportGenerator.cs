using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Calteto.Repository;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Writer;

namespace DorriRio;

/// <summary>
/// Creates a page report of the given type for its dates and writes its pages, drawn at 96 dpi,
/// to a PDF in a folder.
/// </summary>
public class ReportGenerator
{
    private readonly IReport _report;

    public ReportGenerator(Type reportType, ILocator loc)
    {
        _report = (IReport)loc.Resolve(reportType);
        DisplayName = reportType.Name;
    }

    public string DisplayName { get; set; }

    public DateTime Date1 { get => _report.Date1; set => _report.Date1 = value; }
    public DateTime Date2 { get => _report.Date2; set => _report.Date2 = value; }

    /// <summary>
    /// The file is named after the report and its first date; a report without pages writes
    /// nothing and gives null.
    /// </summary>
    public async Task<string?> ExportPdf(string folder)
    {
        var pages = (await _report.GetPages()).ToList();
        if (pages.Count == 0)
            return null;

        var size = _report.PageSize;
        var builder = new PdfDocumentBuilder();
        foreach (var page in pages)
        {
            page.Measure(size);
            page.Arrange(new Rect(size));
            page.UpdateLayout();
            var bitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(page);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using var png = new MemoryStream();
            encoder.Save(png);
            // PDF points are 1/72 inch, WPF units 1/96.
            var width = size.Width * 72 / 96;
            var height = size.Height * 72 / 96;
            builder.AddPage(width, height).AddPng(png.ToArray(), new PdfRectangle(0, 0, width, height));
        }

        var path = Path.Combine(folder, $"{DisplayName} {Date1:MM-dd-yy}.pdf");
        await File.WriteAllBytesAsync(path, builder.Build());
        return path;
    }
}
