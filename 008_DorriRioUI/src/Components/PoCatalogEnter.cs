using System;

namespace Dorririo.UI.Components;

/// <summary>
/// The two things a PO typeahead does on Enter. Enter with NO highlighted suggestion
/// commits the typed text as a custom value. Enter WITH one highlighted is the user
/// choosing a suggestion, which is left to MudAutocomplete.
/// </summary>
public static class PoCatalogEnter
{
    /// <summary>True for an Enter keydown that carries no modifier at all.</summary>
    public static bool IsPlainEnter(string key, bool shift, bool alt, bool ctrl, bool meta) =>
        (key == "Enter" || key == "NumpadEnter") && !shift && !alt && !ctrl && !meta;

    /// <summary>Whether Enter should commit the TYPED text: plain Enter with nothing highlighted.</summary>
    public static bool CommitTypedText(bool arrowPick, string key, bool shift, bool alt, bool ctrl, bool meta) =>
        IsPlainEnter(key, shift, alt, ctrl, meta) && !arrowPick;

    /// <summary>A suggestion is highlighted and Enter belongs to MudAutocomplete to pick it.</summary>
    public static bool PickHighlightedSuggestion(bool arrowPick, string key, bool shift, bool alt, bool ctrl, bool meta) =>
        IsPlainEnter(key, shift, alt, ctrl, meta) && arrowPick;

    /// <summary>
    /// The text a commit should emit, or null when it is exactly what is already stored.
    /// </summary>
    public static string? TextToCommit(string? stored, string? edited)
    {
        // Null edited text commits as empty, and a null stored value compares as empty, so null vs
        // "" is never a change.
        string? text = edited ?? string.Empty;

        bool unadopted = !string.Equals(text, stored ?? string.Empty, StringComparison.Ordinal);
        // Example: stored "PO-1", edited "po-1" differs under ordinal comparison and is emitted;
        // edited "PO-1" returns null.
        return unadopted ? text : null;
    }
}
