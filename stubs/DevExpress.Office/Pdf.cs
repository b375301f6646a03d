// Stand-in for DevExpress.Pdf (PdfDocumentProcessor and its document, pages, rectangles and graphics):
// loads, builds, copies and saves PDF pages with PDFsharp and draws text and images onto them. Pages are
// not rasterised: CreateBitmap gives a white image of the page's proportions.
using System.Drawing;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf.IO;
using SharpPage = PdfSharp.Pdf.PdfPage;
using SharpDocument = PdfSharp.Pdf.PdfDocument;

namespace DevExpress.Pdf;

public sealed class PdfRectangle
{
    public PdfRectangle(double left, double bottom, double right, double top)
    {
        Left = left;
        Bottom = bottom;
        Right = right;
        Top = top;
    }

    public double Left { get; }
    public double Bottom { get; }
    public double Right { get; }
    public double Top { get; }
    public double Width => Right - Left;
    public double Height => Top - Bottom;
}

public sealed class PdfPage
{
    internal PdfPage(PdfDocumentProcessor owner, SharpPage page)
    {
        Owner = owner;
        Page = page;
    }

    internal PdfDocumentProcessor Owner { get; }
    internal SharpPage Page { get; }

    /// <summary>
    /// The box always starts at 0, 0 and spans the page size, so an offset or cropped crop box from
    /// a loaded file is not reported, while DevExpress gives the page's own crop box.
    /// </summary>
    public PdfRectangle CropBox => new(0, 0, Page.Width.Point, Page.Height.Point);
    /// <summary>
    /// Media box and crop box are always equal in this stub; in DevExpress they are separate page
    /// boxes and can differ.
    /// </summary>
    public PdfRectangle MediaBox => CropBox;
}

public sealed class PdfDocument
{
    internal PdfDocument(PdfDocumentProcessor owner)
    {
        Pages = new PdfPageList(owner);
    }

    public PdfPageList Pages { get; }
}

/// <summary>The pages of a document; adding another document's page copies it in.</summary>
public sealed class PdfPageList : System.Collections.ObjectModel.Collection<PdfPage>
{
    private readonly PdfDocumentProcessor _owner;

    internal PdfPageList(PdfDocumentProcessor owner) => _owner = owner;

    protected override void InsertItem(int index, PdfPage item)
    {
        base.InsertItem(index, ReferenceEquals(item.Owner, _owner) ? item : _owner.Import(item));
    }
}

public sealed class PdfDocumentProcessor : IDisposable
{
    private SharpDocument _pdf = new();
    private byte[] _source = Array.Empty<byte>();

    static PdfDocumentProcessor()
    {
        GlobalFontSettings.UseWindowsFontsUnderWindows = true;
    }

    public PdfDocumentProcessor()
    {
        Document = new PdfDocument(this);
    }

    public PdfDocument Document { get; private set; }

    public void LoadDocument(string path) => Load(File.ReadAllBytes(path));

    public void LoadDocument(Stream stream)
    {
        using var copy = new MemoryStream();
        stream.CopyTo(copy);
        Load(copy.ToArray());
    }

    public void CreateEmptyDocument()
    {
        _source = Array.Empty<byte>();
        _pdf = new SharpDocument();
        Document = new PdfDocument(this);
    }

    public void AddNewPage(PdfRectangle mediaBox)
    {
        var page = _pdf.AddPage();
        page.Width = XUnit.FromPoint(mediaBox.Width);
        page.Height = XUnit.FromPoint(mediaBox.Height);
        Document.Pages.Add(new PdfPage(this, page));
    }

    public PdfGraphics CreateGraphics() => new();

    /// <summary>A white bitmap of the page's proportions, its longer edge <paramref name="largestEdgeLength"/> pixels.</summary>
    public Bitmap CreateBitmap(int pageNumber, int largestEdgeLength)
    {
        var box = Document.Pages[pageNumber - 1].CropBox;
        var scale = largestEdgeLength / Math.Max(box.Width, box.Height);
        var bitmap = new Bitmap(Math.Max(1, (int)Math.Round(box.Width * scale)), Math.Max(1, (int)Math.Round(box.Height * scale)));
        using var g = Graphics.FromImage(bitmap);
        g.Clear(Color.White);
        return bitmap;
    }

    public void SaveDocument(string path) => _pdf.Save(path);

    public void SaveDocument(Stream stream) => _pdf.Save(stream, false);

    public void Dispose() => _pdf.Dispose();

    private void Load(byte[] bytes)
    {
        _source = bytes;
        _pdf = PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Modify);
        Document = new PdfDocument(this);
        foreach (var page in _pdf.Pages)
            Document.Pages.Add(new PdfPage(this, page));
    }

    /// <summary>PDFsharp copies pages only from a document opened for import: the source is read again so.</summary>
    internal PdfPage Import(PdfPage page)
    {
        var index = page.Owner._pdf.Pages.Cast<SharpPage>().ToList().IndexOf(page.Page);
        using var source = PdfReader.Open(new MemoryStream(page.Owner.Bytes()), PdfDocumentOpenMode.Import);
        return new PdfPage(this, _pdf.AddPage(source.Pages[index]));
    }

    private byte[] Bytes()
    {
        using var saved = new MemoryStream();
        _pdf.Save(saved, false);
        return saved.ToArray();
    }
}

/// <summary>Collects drawing, then puts it on a page in front of its content.</summary>
public sealed class PdfGraphics : IDisposable
{
    private readonly List<Action<XGraphics, double>> _drawing = new();

    public void DrawImage(Image image, RectangleF bounds)
    {
        using var png = new MemoryStream();
        image.Save(png, System.Drawing.Imaging.ImageFormat.Png);
        var bytes = png.ToArray();
        _drawing.Add((g, scale) =>
        {
            using var xImage = XImage.FromStream(new MemoryStream(bytes));
            g.DrawImage(xImage, bounds.X * scale, bounds.Y * scale, bounds.Width * scale, bounds.Height * scale);
        });
    }

    public void DrawString(string text, Font font, SolidBrush brush, PointF location)
    {
        var color = XColor.FromArgb(brush.Color.A, brush.Color.R, brush.Color.G, brush.Color.B);
        _drawing.Add((g, scale) =>
            g.DrawString(text, new XFont(font.Name, font.SizeInPoints), new XSolidBrush(color), location.X * scale, location.Y * scale, XStringFormats.TopLeft));
    }

    /// <summary>Draws what was collected; graphics units are 1/<paramref name="dpiX"/> inch.</summary>
    public void AddToPageForeground(PdfPage page, float dpiX, float dpiY)
    {
        using var g = XGraphics.FromPdfPage(page.Page, XGraphicsPdfPageOptions.Append);
        foreach (var draw in _drawing)
            draw(g, 72.0 / dpiX);
    }

    public void Dispose() => _drawing.Clear();
}
