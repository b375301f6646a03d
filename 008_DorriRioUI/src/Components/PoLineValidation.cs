using System.ComponentModel;

namespace Dorririo.UI.Components;

/// <summary>
/// Inline-edit feedback for a PO line: the per-property error message and the
/// CSS class that marks a cell in error.
/// </summary>
public static class PoLineValidation
{
    /// <summary>
    /// The CSS class marking a cell whose property has an error.
    /// </summary>
    public const string ErrorClass = "po-field-error";

    /// <summary>
    /// The line's error text for a property, or null while none applies (and
    /// for a null line or an empty name).
    /// </summary>
    public static string? Message(IDataErrorInfo? line, string property)
    {
        if (line == null || string.IsNullOrEmpty(property)) return null;
        // The indexer may return null or whitespace; both are treated as no error.
        string error = line[property];
        return string.IsNullOrWhiteSpace(error) ? null : error;
    }

    /// <summary>
    /// The class set on a cell, given whether the view is currently showing its
    /// errors: the error class only when revealing and a message exists.
    /// </summary>
    public static string CellClass(IDataErrorInfo? line, string property, bool reveal) =>
        reveal && Message(line, property) != null ? ErrorClass : "";
}
