namespace Dorririo.UI.Components.Grid;

/// <summary>
/// One exported cell as it was presented: the text exactly as the grid rendered it, and
/// the underlying typed value. Keeping both is what makes the sheet a data export rather
/// than a picture of the screen - numbers, dates and booleans stay typed in the XLSX
/// while they are also the same words you could select on screen.
/// </summary>
public sealed record GridExportCell(
    string Text,
    object? Value = null,
    string? NumberFormat = null)
{
    /// <summary>
    /// Shared filler for a row shorter than the header list; its Value is null, so it is written as
    /// empty text.
    /// </summary>
    public static readonly GridExportCell Empty = new(string.Empty);
}

/// <summary>
/// The rendered content of a grid, independent of any file format. Both renderers
/// (clipboard text and XLSX) are written against this shape, so they can never disagree
/// about which cells or rows made it out.
/// </summary>
public sealed record GridExportTable(
    IReadOnlyList<string> Headers,
    IReadOnlyList<IReadOnlyList<GridExportCell>> Rows);
