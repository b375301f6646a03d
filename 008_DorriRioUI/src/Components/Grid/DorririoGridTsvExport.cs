using System.Globalization;
using System.Text;

namespace Dorririo.UI.Components.Grid;

/// <summary>
/// Clipboard text and XLSX helpers share the same GridExportTable, so both formats carry the same
/// cells.
/// </summary>
public static class GridExport
{
    public const string XlsxContentType =
        "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

    /// <summary>
    /// Tab-separated text, the format spreadsheets exchange on the clipboard: pasting
    /// straight into Excel or Sheets places each tab in its own cell. CRLF line endings
    /// keep Excel happy on Windows.
    /// </summary>
    public static string ToTabSeparated(GridExportTable table)
    {
        var text = new StringBuilder();
        // Headers have no typed value, so they always go through the formula guard.
        AppendLine(text, table.Headers.Select(NeutralizeFormula));
        foreach (var row in table.Rows)
            AppendLine(text, row.Select(ClipboardText));
        return text.ToString();
    }

    // Free text is guarded against formula injection; a typed value is pasted as shown.
    private static string ClipboardText(GridExportCell cell) => cell.Value switch
    {
        null or string _ => NeutralizeFormula(cell.Text),
        _ => cell.Text
    };

    /// <summary>
    /// Formula-injection guard (CWE-1236 / OWASP CSV-injection). Cells carry user-controlled
    /// text, so a value beginning with a formula sigil must not be taken as a formula when
    /// the text is pasted into a spreadsheet; it is prefixed with an apostrophe so it is
    /// read literally. A lone '+' or '-' and values that read as plain numbers are left
    /// alone, so numeric columns are not corrupted.
    /// </summary>
    public static string NeutralizeFormula(string? value)
    {
        // Null is treated as empty, which never needs a guard and comes back as "".
        value ??= string.Empty;
        // Leading whitespace is skipped when testing for a sigil, but the apostrophe goes in front
        // of the untrimmed value.
        var trimmed = value.TrimStart();
        // Examples: "=1+1" and "@x" need a guard; a lone "+" or "-" does not; a lone "=" does.
        var needsGuard = trimmed.Length > 0
            && trimmed[0] is '=' or '+' or '-' or '@'
            && !(trimmed.Length == 1 && trimmed[0] != '='); // a lone '+'/'-' is not a formula
        if (!needsGuard) return value;
        // A signed number is read as a value, not a formula.
        if (trimmed.Length > 1 && IsPlainNumber(trimmed)) return value;
        // The apostrophe makes the spreadsheet treat the rest as literal text.
        return "'" + value;
    }

    /// <summary>
    /// Only the parse result is used; the parsed value is discarded.
    /// </summary>
    private static bool IsPlainNumber(string text)
    {
        // Currency symbols are stripped so a formatted amount still reads as a number,
        // in either the current or the invariant culture.
        var stripped = new string(text.Where(
            c => char.GetUnicodeCategory(c) is not UnicodeCategory.CurrencySymbol).ToArray());
        // NumberStyles.Number allows a leading sign, thousands separators and one decimal point,
        // but no exponent, so "-1E5" is guarded.
        return decimal.TryParse(stripped, NumberStyles.Number, CultureInfo.CurrentCulture, out _)
            || decimal.TryParse(stripped, NumberStyles.Number, CultureInfo.InvariantCulture, out _);
    }

    /// <summary>
    /// Every line, including the last, ends with CRLF, so the text always ends in "\r\n".
    /// </summary>
    private static void AppendLine(StringBuilder text, IEnumerable<string> cells)
    {
        var first = true;
        foreach (var cell in cells)
        {
            // The tab is written before every cell except the first, so no line ends with a
            // trailing tab.
            if (!first) text.Append('\t');
            first = false;
            text.Append(EscapeCell(cell));
        }
        text.Append("\r\n");
    }

    /// <summary>
    /// CSV-style escaping applied per cell: a value that contains a tab, a line break or a
    /// double quote would otherwise split into extra columns or rows on paste, so it is
    /// wrapped in quotes with embedded quotes doubled, which is what every spreadsheet
    /// application expects from quoted tab-separated text.
    /// </summary>
    public static string EscapeCell(string? value)
    {
        value ??= string.Empty;
        // Quoting only when needed keeps common cells unchanged: "a\"b" becomes "\"a\"\"b\"" while
        // "abc" stays as is.
        return value.IndexOfAny(new[] { '\t', '\r', '\n', '"' }) < 0
            ? value
            : "\"" + value.Replace("\"", "\"\"") + "\"";
    }

    /// <summary>
    /// A safe file name: the caption is user content shown next to the file, so it can
    /// contain anything a directory listing cannot hold.
    /// </summary>
    public static string FileName(string name, DateTime today)
    {
        // The extra characters are added because GetInvalidFileNameChars differs by platform;
        // Windows-forbidden characters are replaced even on other hosts.
        var invalid = Path.GetInvalidFileNameChars().Concat(['<', '>', ':', '"', '/', '\\', '|', '?', '*']).ToHashSet();
        // Every invalid or control character becomes '-', then leading and trailing spaces, dots
        // and dashes are trimmed, so "..a/b.." becomes "a-b".
        var safe = new string((name ?? "").Trim().Select(c => invalid.Contains(c) || char.IsControl(c) ? '-' : c).ToArray())
            .Trim(' ', '.', '-');
        // An empty or all-invalid caption still gives a usable name, e.g.
        // "Export-2024-01-31.xlsx".
        if (safe.Length == 0) safe = "Export";
        // The cut to 80 characters can leave a trailing dot or dash, so it is trimmed again.
        if (safe.Length > 80) safe = safe[..80].TrimEnd(' ', '.', '-');
        // Invariant culture keeps the date part in ASCII digits with a fixed layout whatever the
        // user's culture.
        return $"{safe}-{today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}.xlsx";
    }

    /// <summary>
    /// Classifies a cell value: booleans, dates and numbers keep their typed value (dates
    /// and numbers with an Excel format); nulls and anything else are exported as text.
    /// </summary>
    public static GridExportCell PropertyCell(object? value, string text, string? format)
    {
        // Anything not matched below, for example an enum or a string, keeps only its shown text,
        // so it is written as text.
        switch (value)
        {
            case null:
                return new GridExportCell(text);
            case bool b:
                return new GridExportCell(text, b);
            case DateTime d:
                return new GridExportCell(text, d, ExcelDateFormat(format, d));
            case DateTimeOffset o:
                // The offset is dropped: the clock time as stored is exported, not converted to
                // local or UTC time.
                return new GridExportCell(text, o.DateTime, ExcelDateFormat(format, o.DateTime));
            case DateOnly day:
                // Passing null as the value means a DateOnly with no format always gets a short
                // date and never a time.
                return new GridExportCell(text, day.ToDateTime(TimeOnly.MinValue), ExcelDateFormat(format, null));
            case byte: case sbyte: case short: case ushort: case int: case uint:
            case long: case ulong: case float: case double: case decimal:
                // Every numeric type becomes a double, the one numeric type the writer handles.
                // Large long, ulong or decimal values can lose precision past about 15 to 17
                // significant digits.
                return new GridExportCell(text, Convert.ToDouble(value, CultureInfo.InvariantCulture), ExcelNumberFormat(format));
            default:
                return new GridExportCell(text);
        }
    }

    /// <summary>
    /// Maps a .NET numeric format to Excel's: the standard N, F, C, P and D formats with an
    /// optional precision are translated, a custom format made only of Excel's numeric
    /// pattern characters is used as is, and anything else is dropped rather than guessed.
    /// </summary>
    public static string? ExcelNumberFormat(string? format)
    {
        // No format means Excel's default General format.
        if (string.IsNullOrWhiteSpace(format)) return null;
        var f = format.Trim();
        var kind = char.ToUpperInvariant(f[0]);
        // NumberStyles.None accepts digits only, so "N-1" or "N 2" gives no precision and is not
        // treated as a standard format.
        int? digits = f.Length > 1 && int.TryParse(f[1..], NumberStyles.None, CultureInfo.InvariantCulture, out var d) ? d : null;
        // Standard formats hold at most two precision digits, e.g. "N2" gives "#,##0.00" and "P1"
        // gives "0.0%". "F123" is too long and falls through to the custom check.
        if (f.Length <= 3 && (f.Length == 1 || digits is not null))
            return kind switch
            {
                'N' => "#,##0" + Decimals(digits ?? 2),
                'F' => "0" + Decimals(digits ?? 2),
                'C' => "$#,##0" + Decimals(digits ?? 2),
                'P' => "0" + Decimals(digits ?? 2) + "%",
                'D' => digits is > 0 ? new string('0', Math.Min(digits.Value, 15)) : "0",
                _ => null
            };
        // A custom format is kept only if every character is in the allowed set, e.g. "#,##0.0" is
        // kept. Letters, quotes and ';' sections are dropped.
        return f.All(c => "0#.,%-$ ()".Contains(c)) ? f : null;

        // The cap of 15 decimals matches the precision of a double.
        static string Decimals(int count) => count > 0 ? "." + new string('0', Math.Min(count, 15)) : "";
    }

    /// <summary>
    /// Maps a .NET date format to Excel's: a custom pattern made only of pattern characters
    /// is used with the AM/PM designator spelled Excel's way; "g"/"G", or no format on a
    /// value with a time of day, gives a date and time; anything else a short date.
    /// </summary>
    public static string ExcelDateFormat(string? format, DateTime? value)
    {
        // A single-character standard format like "d" or "g" is never copied; it goes to the time
        // check below.
        var f = format?.Trim();
        // A pattern is copied only if every character is an allowed pattern character, so any
        // quoted literal or other letter drops it to the fallback.
        if (!string.IsNullOrEmpty(f) && f.Length > 1
            && f.All(c => "yMdHhmst/-:. ".Contains(c)))
            return f.Replace("tt", "AM/PM").Replace("t", "AM/PM");
        // With no format, a DateTime at exactly midnight counts as date-only.
        var time = f is "g" or "G" || string.IsNullOrEmpty(f) && value is { TimeOfDay.Ticks: > 0 };
        return time ? "m/d/yyyy h:mm AM/PM" : "m/d/yyyy";
    }
}

/// <summary>
/// One export column: its header, the index of its rendered text within a row's rendered
/// cells, an optional accessor for the typed value, an optional display text used when no
/// rendered text exists, and the .NET format applied to the typed value.
/// A column without a <paramref name="Value"/> accessor exports its text only.
/// </summary>
public sealed record GridExportColumn<T>(
    string Header,
    int CellIndex,
    Func<T, object?>? Value = null,
    Func<T, string?>? Display = null,
    string? Format = null);

/// <summary>
/// Builds the render table from a grid: headers and shown rows in display order, the
/// typed value and shown text extracted per column. Values and display texts that
/// throw are exported as the shown text (or empty) rather than faulting the export.
/// </summary>
public static class GridExportBuilder
{
    /// <summary>
    /// Headers from the columns; rows from the shown (sorted/filtered) rows, each cell
    /// being the shown rendering and, when a value accessor exists, the typed value
    /// classified by GridExport.PropertyCell.
    /// </summary>
    public static GridExportTable Build<T>(
        IReadOnlyList<GridExportColumn<T>> columns,
        IEnumerable<T> rows,
        Func<T, int> rowKey,
        IReadOnlyDictionary<int, string?[]> rendered)
    {
        var headers = columns.Select(column => column.Header).ToList();
        var exported = new List<IReadOnlyList<GridExportCell>>();
        foreach (var row in rows)
        {
            rendered.TryGetValue(rowKey(row), out var cells);
            var cellList = new List<GridExportCell>(columns.Count);
            foreach (var column in columns)
            {
                var shown = cells is not null && column.CellIndex < cells.Length ? cells[column.CellIndex] : null;
                object? value = null;
                try { value = column.Value?.Invoke(row); }
                catch (Exception ex) when (ex is NullReferenceException or InvalidOperationException or InvalidCastException) { }
                var text = shown ?? SafeDisplay(column, row) ?? "";
                cellList.Add(column.Value is null
                    ? new GridExportCell(text)
                    : GridExport.PropertyCell(value, text, column.Format));
            }
            exported.Add(cellList);
        }
        return new GridExportTable(headers, exported);
    }

    private static string? SafeDisplay<T>(GridExportColumn<T> column, T row)
    {
        try { return column.Display?.Invoke(row); }
        catch (Exception ex) when (ex is NullReferenceException or InvalidOperationException or InvalidCastException or FormatException) { return null; }
    }

    /// <summary>
    /// A value formatted with the column's declared format and the culture, or with the
    /// culture alone when no format is given; null gives an empty string.
    /// </summary>
    public static string FormatValue(object? value, string? format, CultureInfo? culture)
    {
        if (value is null) return "";
        culture ??= CultureInfo.CurrentCulture;
        if (!string.IsNullOrEmpty(format) && value is IFormattable formattable)
            return formattable.ToString(format, culture);
        if (value is IFormattable plain)
            return plain.ToString(null, culture);
        return value.ToString() ?? "";
    }
}
