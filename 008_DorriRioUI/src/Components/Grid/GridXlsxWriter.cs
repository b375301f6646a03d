using DevExpress.Export.Xl;
using XlLib = DevExpress.Export.Xl.XlExport;

namespace Dorririo.UI.Components.Grid;

/// <summary>
/// Writes the whole file into memory and returns its bytes.
/// </summary>
public static class GridXlsxWriter
{
    /// <summary>
    /// A one-sheet XLSX of the grid: the real sorted and filtered rows, bold header row
    /// over a frozen first row with auto filters, column widths fitted to the longest
    /// cell (at most 60 characters), typed write for numbers/dates/booleans, and the
    /// column's display format (or Excel's short date) on numeric and temporal cells.
    /// No merged cells.
    /// </summary>
    public static byte[] Write(GridExportTable table, string sheetName = "Sheet1")
    {
        using var stream = new MemoryStream();
        // The document and sheet are disposed before ToArray, so the ZIP package is finished
        // before its bytes are read.
        using (var document = XlLib.CreateExporter(XlDocumentFormat.Xlsx).CreateDocument(stream))
        using (var sheet = document.CreateSheet())
        {
            sheet.Name = SheetName(sheetName);
            // Header length is the starting width, and only columns that have a header get a
            // width.
            var widths = table.Headers.Select(header => header.Length).ToArray();
            foreach (var row in table.Rows)
                for (var i = 0; i < widths.Length && i < row.Count; i++)
                    widths[i] = Math.Max(widths[i], LongestLine(row[i].Text));
            // Explicit column widths (no merged cells anywhere in this sheet).
            foreach (var width in widths)
                using (var column = sheet.CreateColumn())
                    column.WidthInCharacters = Math.Clamp(width + 2, 6, 60);
            // One bold formatting object is shared by every header cell.
            var bold = new XlCellFormatting { Font = new XlFont { Bold = true } };
            using (var row = sheet.CreateRow())
                foreach (var header in table.Headers)
                    using (var cell = row.CreateCell())
                    {
                        cell.Value = header;
                        cell.ApplyFormatting(bold);
                    }
            foreach (var exported in table.Rows)
                using (var row = sheet.CreateRow())
                    for (var i = 0; i < table.Headers.Count; i++)
                        using (var cell = row.CreateCell())
                            WriteCell(cell, i < exported.Count ? exported[i] : GridExportCell.Empty);
            // Freezes the row below the header so the header stays in view.
            sheet.SplitPosition = new XlCellPosition(0, 1);
            if (table.Headers.Count > 0)
                sheet.AutoFilterRange = XlCellRange.FromLTRB(0, 0, table.Headers.Count - 1, table.Rows.Count);
        }
        return stream.ToArray();
    }

    private static void WriteCell(IXlCell cell, GridExportCell value)
    {
        // Only double, DateTime and bool are written as typed values, matching what PropertyCell
        // produces. Any other value is written as its text.
        switch (value.Value)
        {
            case double d: cell.Value = d; break;
            case DateTime d: cell.Value = d; break;
            case bool b: cell.Value = b; break;
            default:
                cell.Value = value.Text;
                // Wrapping is turned on only for multi-line text, so the line breaks show in the
                // cell.
                if (value.Text.Contains('\n'))
                    cell.ApplyFormatting(new XlCellFormatting { Alignment = new XlCellAlignment { WrapText = true } });
                return;
        }
        switch (value.NumberFormat)
        {
            // A date with no mapped format still gets a date format; a number with none keeps
            // Excel's General format.
            case null when value.Value is DateTime:
                cell.ApplyFormatting(new XlCellFormatting { NumberFormat = XlNumberFormat.ShortDate });
                break;
            case not null:
                cell.ApplyFormatting(new XlCellFormatting { NumberFormat = value.NumberFormat });
                break;
        }
    }

    /// <summary>
    /// Width counts the longest line, so "ab\r\nabcd" measures 4.
    /// </summary>
    private static int LongestLine(string text) =>
        text.Length == 0 ? 0 : text.Split('\n').Max(line => line.TrimEnd('\r').Length);

    /// <summary>
    /// 31 characters max, and none of the characters Excel forbids in a sheet name.
    /// </summary>
    internal static string SheetName(string name)
    {
        // Removes characters Excel does not allow in a sheet name. An apostrophe is trimmed only
        // from the ends, where Excel rejects it.
        var safe = new string((name ?? "").Where(c => c is not ('*' or ':' or '?' or '/' or '\\' or '[' or ']') && !char.IsControl(c)).ToArray())
            .Trim().Trim('\'');
        if (safe.Length == 0) safe = "Sheet1";
        // The 31-character limit is applied after cleanup, so trimming cannot push a name back
        // over the limit.
        return safe.Length > 31 ? safe[..31] : safe;
    }
}
