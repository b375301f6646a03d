// Part of the stand-in for DevExpress XtraPrinting (DevExpress Reporting): writes lines of text on A4
// pages of a PDF through PdfPig, in the standard Helvetica font.
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace DevExpress.XtraPrinting.Native;

public static class PdfTextWriter
{
    private const double FontSize = 10;
    private const double Margin = 40;
    private const double LineHeight = 13;

    public static byte[] Write(IEnumerable<string> lines)
    {
        var builder = new PdfDocumentBuilder();
        var font = builder.AddStandard14Font(Standard14Font.Helvetica);
        var page = builder.AddPage(PageSize.A4);
        var top = page.PageSize.Height - Margin;
        var y = top;
        foreach (var line in lines)
        {
            if (y < Margin)
            {
                page = builder.AddPage(PageSize.A4);
                y = top;
            }
            // The standard font has the Latin-1 letters only.
            var text = new string(line.Select(c => c >= ' ' && c <= '\u00ff' ? c : '?').ToArray());
            if (text.Trim().Length > 0)
            {
                page.AddText(text, FontSize, new PdfPoint(Margin, y), font);
            }
            y -= LineHeight;
        }
        return builder.Build();
    }
}
