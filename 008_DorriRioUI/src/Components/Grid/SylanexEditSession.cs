namespace Dorririo.UI.Components.Grid;

/// <summary>
/// One in-place edit: tracks whether it has changes and holds the callbacks
/// that commit, cancel, or resolve it ahead of a save.
/// </summary>
public sealed class SylanexEditSession
{
    /// <summary>
    /// All three callbacks belong to one registration and are always set or cleared together.
    /// </summary>
    private Func<Task<bool>>? _commit;
    private Action? _cancel;
    private Func<bool, Task<bool>>? _resolveForSave;

    /// <summary>True once the edit has been marked changed.</summary>
    public bool HasChanges { get; private set; }

    /// <summary>
    /// Mark the edit dirty. The flag stays set.
    /// </summary>
    internal void MarkChanged() => HasChanges = true;

    /// <summary>
    /// Register the open edit's conclusion. Reregistration replaces the callbacks.
    /// </summary>
    public void Register(
        Func<Task<bool>> commit,
        Action cancel,
        Func<bool, Task<bool>>? resolveForSave = null)
    {
        _commit = commit;
        _cancel = cancel;
        _resolveForSave = resolveForSave;
    }

    /// <summary>Unregister only when the given commit is still the registered one; a newer edit's registration survives.</summary>
    public void Unregister(Func<Task<bool>> commit)
    {
        // Reference comparison on the delegate: a late unregister from an older edit leaves a
        // newer registration in place.
        if (_commit == commit)
        {
            _commit = null;
            _cancel = null;
            _resolveForSave = null;
        }
    }

    /// <summary>Commit the open edit; true when nothing is registered.</summary>
    internal Task<bool> CommitAsync() => _commit?.Invoke() ?? Task.FromResult(true);

    /// <summary>Resolve any in-row work ahead of a save; true when nothing is registered.</summary>
    internal Task<bool> ResolveForSaveAsync(bool canBlock) => _resolveForSave?.Invoke(canBlock) ?? Task.FromResult(true);

    /// <summary>Cancel the open edit.</summary>
    internal void Cancel() => _cancel?.Invoke();

    /// <summary>
    /// Conclude the open edit from the editor by running <see cref="Finish"/>.
    /// </summary>
    public Task CommitFromEditorAsync() => Finish();

    /// <summary>
    /// The edit's conclusion. Does nothing until set.
    /// </summary>
    internal Func<Task> Finish { get; set; } = () => Task.CompletedTask;
}
