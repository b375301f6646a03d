// Stand-in for DevExpress.Spreadsheet's Workbook: sheets of cells set by row and column, saved as XLSX
// through the DevExpress.Export stand-in.
using DevExpress.Export.Xl;

namespace DevExpress.Spreadsheet;

public enum DocumentFormat
{
    Xlsx,
}

public sealed class Cell
{
    public object? Value { get; private set; }

    public void SetValue(object? value) => Value = value;
}

public sealed class CellCollection
{
    private readonly SortedDictionary<int, SortedDictionary<int, Cell>> _rows = new();

    public Cell this[int row, int column]
    {
        get
        {
            if (!_rows.TryGetValue(row, out var cells)) _rows[row] = cells = new SortedDictionary<int, Cell>();
            if (!cells.TryGetValue(column, out var cell)) cells[column] = cell = new Cell();
            return cell;
        }
    }

    internal IEnumerable<(int Row, SortedDictionary<int, Cell> Cells)> Rows => _rows.Select(r => (r.Key, r.Value));
}

public sealed class Worksheet
{
    internal Worksheet(string name) => Name = name;

    public string Name { get; set; }

    public CellCollection Cells { get; } = new();
}

public sealed class Workbook : IDisposable
{
    public Workbook()
    {
        Worksheets.Add(new Worksheet("Sheet1"));
    }

    public List<Worksheet> Worksheets { get; } = new();

    public void SaveDocument(Stream stream, DocumentFormat format)
    {
        using var document = XlExport.CreateExporter(XlDocumentFormat.Xlsx).CreateDocument(stream);
        foreach (var worksheet in Worksheets)
        {
            using var sheet = document.CreateSheet();
            sheet.Name = worksheet.Name;
            var next = 0;
            foreach (var (rowIndex, cells) in worksheet.Cells.Rows)
            {
                // Rows are written in order; skipped row numbers stay empty.
                for (; next < rowIndex; next++) using (sheet.CreateRow()) { }
                using var row = sheet.CreateRow();
                next++;
                var column = 0;
                foreach (var (columnIndex, value) in cells)
                {
                    for (; column < columnIndex; column++) using (row.CreateCell()) { }
                    using var cell = row.CreateCell();
                    cell.Value = value.Value;
                    column++;
                }
            }
        }
    }

    /// <summary>
    /// The body is empty, so disposing frees nothing here, unlike the DevExpress Workbook, which
    /// releases its document resources.
    /// </summary>
    public void Dispose()
    {
    }
}
