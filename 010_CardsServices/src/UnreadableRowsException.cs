using System.Linq;
using System.Text.Json;

namespace Cards.Services;

/// <summary>
/// A read returned rows that could not be deserialized and were dropped, so the affected
/// document type loaded only partially. Callers surface this instead of treating the
/// result as complete.
/// </summary>
public sealed class UnreadableRowsException : JsonException
{
    /// <summary>Sample size shown before "...".</summary>
    public const int ListedRows = 5;

    /// <summary>
    /// The message lists at most ListedRows skipped rows and then a count of the rest. For example,
    /// with 8 skipped rows out of 40, it shows 5 rows and then "; and 3 more".
    /// </summary>
    public UnreadableRowsException(
        string docType,
        int rowCount,
        IReadOnlyList<string> skippedRows,
        Exception firstError)
        : base(Describe(docType, rowCount, skippedRows), firstError)
    {
        DocType = docType;
        RowCount = rowCount;
        // Skipped counts every dropped row, while FirstRows keeps only the first ListedRows of
        // them.
        Skipped = skippedRows.Count;
        FirstRows = skippedRows.Take(ListedRows).ToList();

        // These keys carry the impact through to logs that omit the exception message.
        Data["DocType"] = DocType;
        Data["Skipped"] = Skipped;
        Data["RowCount"] = RowCount;
    }

    /// <summary>Document type whose read lost rows, e.g. "WelderQualification".</summary>
    public string DocType { get; }

    /// <summary>Rows returned by the query, before unreadable ones were dropped.</summary>
    public int RowCount { get; }

    /// <summary>Number of rows dropped; some, but not necessarily all, of the document type.</summary>
    public int Skipped { get; }

    /// <summary>Up to <see cref="ListedRows"/> unreadable stored rows, in read order.</summary>
    public IReadOnlyList<string> FirstRows { get; }

    private static string Describe(string docType, int rowCount, IReadOnlyList<string> skippedRows)
    {
        var listed = string.Join("; ", skippedRows.Take(ListedRows));
        // The tail appears only when more rows were skipped than are listed; exactly five rows
        // gives no tail.
        var tail = skippedRows.Count > ListedRows
            ? $"; and {skippedRows.Count - ListedRows} more"
            : "";
        return $"Skipped {skippedRows.Count} unreadable {docType} rows of {rowCount}: {listed}{tail}";
    }
}
