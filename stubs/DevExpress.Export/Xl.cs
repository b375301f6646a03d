// Stand-in for DevExpress.Export.Xl (DevExpress spreadsheet export): an exporter that writes one
// XLSX package of sheets, columns, rows and cells with bold, wrap and number-format styles, a
// frozen split and an auto filter.
using System.Globalization;
using System.IO.Compression;
using System.Security;
using System.Text;

namespace DevExpress.Export.Xl;

public enum XlDocumentFormat
{
    Xlsx,
}

public static class XlExport
{
    /// <summary>
    /// The format argument is ignored and an XLSX exporter is always returned, whereas DevExpress
    /// picks the exporter from the format; this stub's XlDocumentFormat also offers only Xlsx.
    /// </summary>
    public static IXlExporter CreateExporter(XlDocumentFormat format) => new XlsxExporter();
}

public interface IXlExporter
{
    IXlDocument CreateDocument(Stream stream);
}

public interface IXlDocument : IDisposable
{
    IXlSheet CreateSheet();
}

public interface IXlSheet : IDisposable
{
    string Name { get; set; }
    XlCellPosition SplitPosition { get; set; }
    XlCellRange? AutoFilterRange { get; set; }
    IXlColumn CreateColumn();
    IXlRow CreateRow();
}

public interface IXlColumn : IDisposable
{
    float WidthInCharacters { get; set; }
}

public interface IXlRow : IDisposable
{
    IXlCell CreateCell();
}

public interface IXlCell : IDisposable
{
    object? Value { get; set; }
    void ApplyFormatting(XlCellFormatting formatting);
}

public readonly record struct XlCellPosition(int Column, int Row);

public sealed record XlCellRange(int Left, int Top, int Right, int Bottom)
{
    public static XlCellRange FromLTRB(int left, int top, int right, int bottom) => new(left, top, right, bottom);
}

public class XlFont
{
    public bool Bold { get; set; }
}

public class XlCellAlignment
{
    public bool WrapText { get; set; }
}

/// <summary>An Excel number format code; ShortDate is Excel's built-in short date.</summary>
public sealed class XlNumberFormat
{
    private XlNumberFormat(string code) => Code = code;

    public string Code { get; }

    public static XlNumberFormat ShortDate { get; } = new("m/d/yyyy");

    public static implicit operator XlNumberFormat(string code) => new(code);
}

public class XlCellFormatting
{
    public XlFont? Font { get; set; }
    public XlCellAlignment? Alignment { get; set; }
    public XlNumberFormat? NumberFormat { get; set; }
}

sealed class XlsxExporter : IXlExporter
{
    public IXlDocument CreateDocument(Stream stream) => new XlsxDocument(stream);
}

/// <summary>Collects the sheets and writes the package when disposed.</summary>
sealed class XlsxDocument(Stream stream) : IXlDocument
{
    private readonly List<XlsxSheet> _sheets = [];
    private readonly List<(bool Bold, bool Wrap, string? Format)> _styles = [(false, false, null)];

    public IXlSheet CreateSheet()
    {
        var sheet = new XlsxSheet(this, $"Sheet{_sheets.Count + 1}");
        _sheets.Add(sheet);
        return sheet;
    }

    /// <summary>The index of the cell style with these settings, added when new.</summary>
    internal int Style(bool bold, bool wrap, string? format)
    {
        var index = _styles.IndexOf((bold, wrap, format));
        if (index >= 0) return index;
        _styles.Add((bold, wrap, format));
        return _styles.Count - 1;
    }

    public void Dispose()
    {
        using var zip = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true);
        var sheets = string.Concat(_sheets.Select((s, i) => $"<sheet name=\"{Xml(s.Name)}\" sheetId=\"{i + 1}\" r:id=\"rId{i + 1}\"/>"));
        var sheetRels = string.Concat(_sheets.Select((_, i) =>
            $"<Relationship Id=\"rId{i + 1}\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet{i + 1}.xml\"/>"));
        var sheetTypes = string.Concat(_sheets.Select((_, i) =>
            $"<Override PartName=\"/xl/worksheets/sheet{i + 1}.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>"));
        Write(zip, "[Content_Types].xml",
            "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
            "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>" +
            "<Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
            "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>" +
            "<Override PartName=\"/xl/styles.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml\"/>" +
            sheetTypes + "</Types>");
        Write(zip, "_rels/.rels",
            "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
            "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
        Write(zip, "xl/workbook.xml",
            "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">" +
            $"<sheets>{sheets}</sheets></workbook>");
        Write(zip, "xl/_rels/workbook.xml.rels",
            "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" + sheetRels +
            $"<Relationship Id=\"rId{_sheets.Count + 1}\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles\" Target=\"styles.xml\"/></Relationships>");
        Write(zip, "xl/styles.xml", StylesXml());
        for (var i = 0; i < _sheets.Count; i++) Write(zip, $"xl/worksheets/sheet{i + 1}.xml", _sheets[i].Xml());
    }

    private string StylesXml()
    {
        var formats = _styles.Select(s => s.Format).OfType<string>().Distinct().ToList();
        var numFmts = formats.Count == 0 ? "" :
            $"<numFmts count=\"{formats.Count}\">" + string.Concat(formats.Select((f, i) => $"<numFmt numFmtId=\"{164 + i}\" formatCode=\"{Xml(f)}\"/>")) + "</numFmts>";
        var xfs = string.Concat(_styles.Select(s =>
        {
            var numFmt = s.Format is null ? 0 : 164 + formats.IndexOf(s.Format);
            return $"<xf numFmtId=\"{numFmt}\" fontId=\"{(s.Bold ? 1 : 0)}\" fillId=\"0\" borderId=\"0\" xfId=\"0\"" +
                   (numFmt != 0 ? " applyNumberFormat=\"1\"" : "") + (s.Bold ? " applyFont=\"1\"" : "") +
                   (s.Wrap ? " applyAlignment=\"1\"><alignment wrapText=\"1\"/></xf>" : "/>");
        }));
        return "<styleSheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\">" + numFmts +
               "<fonts count=\"2\"><font><sz val=\"11\"/><name val=\"Calibri\"/></font><font><b/><sz val=\"11\"/><name val=\"Calibri\"/></font></fonts>" +
               "<fills count=\"2\"><fill><patternFill patternType=\"none\"/></fill><fill><patternFill patternType=\"gray125\"/></fill></fills>" +
               "<borders count=\"1\"><border><left/><right/><top/><bottom/><diagonal/></border></borders>" +
               "<cellStyleXfs count=\"1\"><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\"/></cellStyleXfs>" +
               $"<cellXfs count=\"{_styles.Count}\">{xfs}</cellXfs></styleSheet>";
    }

    private static void Write(ZipArchive zip, string name, string xml)
    {
        using var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false));
        writer.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
        writer.Write(xml);
    }

    internal static string Xml(string text) => SecurityElement.Escape(text) ?? "";
}

sealed class XlsxSheet(XlsxDocument document, string name) : IXlSheet
{
    private readonly List<float> _widths = [];
    private readonly List<XlsxRow> _rows = [];

    public string Name { get; set; } = name;
    public XlCellPosition SplitPosition { get; set; }
    public XlCellRange? AutoFilterRange { get; set; }

    public IXlColumn CreateColumn()
    {
        _widths.Add(0);
        return new XlsxColumn(_widths, _widths.Count - 1);
    }

    public IXlRow CreateRow()
    {
        var row = new XlsxRow(document, _rows.Count);
        _rows.Add(row);
        return row;
    }

    public void Dispose()
    {
    }

    internal string Xml()
    {
        var text = new StringBuilder("<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\">");
        if (SplitPosition is { Column: > 0 } or { Row: > 0 })
        {
            var (column, row) = SplitPosition;
            text.Append("<sheetViews><sheetView workbookViewId=\"0\"><pane")
                .Append(column > 0 ? $" xSplit=\"{column}\"" : "").Append(row > 0 ? $" ySplit=\"{row}\"" : "")
                .Append($" topLeftCell=\"{Reference(column, row)}\" state=\"frozen\"/></sheetView></sheetViews>");
        }
        if (_widths.Count > 0)
        {
            text.Append("<cols>");
            for (var i = 0; i < _widths.Count; i++)
                text.Append($"<col min=\"{i + 1}\" max=\"{i + 1}\" width=\"{_widths[i].ToString(CultureInfo.InvariantCulture)}\" customWidth=\"1\"/>");
            text.Append("</cols>");
        }
        text.Append("<sheetData>");
        foreach (var row in _rows) row.Xml(text);
        text.Append("</sheetData>");
        if (AutoFilterRange is { } range)
            text.Append($"<autoFilter ref=\"{Reference(range.Left, range.Top)}:{Reference(range.Right, range.Bottom)}\"/>");
        return text.Append("</worksheet>").ToString();
    }

    /// <summary>A1-style reference of a zero-based column and row.</summary>
    internal static string Reference(int column, int row)
    {
        var letters = "";
        for (var n = column + 1; n > 0; n = (n - 1) / 26) letters = (char)('A' + (n - 1) % 26) + letters;
        return letters + (row + 1).ToString(CultureInfo.InvariantCulture);
    }
}

sealed class XlsxColumn(List<float> widths, int index) : IXlColumn
{
    public float WidthInCharacters
    {
        get => widths[index];
        set => widths[index] = value;
    }

    public void Dispose()
    {
    }
}

sealed class XlsxRow(XlsxDocument document, int index) : IXlRow
{
    private readonly List<XlsxCell> _cells = [];

    public IXlCell CreateCell()
    {
        var cell = new XlsxCell(document);
        _cells.Add(cell);
        return cell;
    }

    public void Dispose()
    {
    }

    internal void Xml(StringBuilder text)
    {
        text.Append($"<row r=\"{index + 1}\">");
        for (var i = 0; i < _cells.Count; i++) _cells[i].Xml(text, XlsxSheet.Reference(i, index));
        text.Append("</row>");
    }
}

sealed class XlsxCell(XlsxDocument document) : IXlCell
{
    private bool _bold;
    private bool _wrap;
    private string? _format;

    public object? Value { get; set; }

    public void ApplyFormatting(XlCellFormatting formatting)
    {
        _bold |= formatting.Font?.Bold == true;
        _wrap |= formatting.Alignment?.WrapText == true;
        _format = formatting.NumberFormat?.Code ?? _format;
    }

    public void Dispose()
    {
    }

    internal void Xml(StringBuilder text, string reference)
    {
        var style = document.Style(_bold, _wrap, _format);
        var s = style == 0 ? "" : $" s=\"{style}\"";
        switch (Value)
        {
            case null:
                text.Append($"<c r=\"{reference}\"{s}/>");
                break;
            case bool b:
                text.Append($"<c r=\"{reference}\"{s} t=\"b\"><v>{(b ? 1 : 0)}</v></c>");
                break;
            case DateTime d:
                text.Append($"<c r=\"{reference}\"{s}><v>{d.ToOADate().ToString(CultureInfo.InvariantCulture)}</v></c>");
                break;
            case double n:
                text.Append($"<c r=\"{reference}\"{s}><v>{n.ToString("R", CultureInfo.InvariantCulture)}</v></c>");
                break;
            default:
                text.Append($"<c r=\"{reference}\"{s} t=\"inlineStr\"><is><t xml:space=\"preserve\">{XlsxDocument.Xml(Value.ToString() ?? "")}</t></is></c>");
                break;
        }
    }
}
