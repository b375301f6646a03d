namespace Dorririo.UI.Shell;

using Dorririo.UI.Components;

/// <summary>
/// The contract a module implements so the shell can close its tab without
/// silently discarding unsaved changes.
/// </summary>
public interface IShellCloseable
{
    /// <summary>True once the widget holds state that has not been saved.</summary>
    bool HasUnsavedChanges { get; }

    /// <summary>Label the tab bar shows for this widget.</summary>
    string DisplayName { get; }

    /// <summary>Validate and save the changes.</summary>
    Task<bool> SaveAsync();

    /// <summary>Abandon the open edit.</summary>
    void DiscardChanges();

    /// <summary>
    /// Commit the edit that is currently open, before the close machinery
    /// checks <see cref="HasUnsavedChanges"/>. Returns how the commit ended;
    /// the close must not proceed over an outcome other than Committed.
    /// The default has nothing to commit and reports Committed.
    /// </summary>
    Task<FocusedCommitOutcome> CommitOpenEditAsync() => Task.FromResult(FocusedCommitOutcome.Committed);
}
