/*
 * Collects status notices newest first, trimming each text, ignoring blank ones and raising
 * Changed after every notice it keeps.
 */
using System.Collections.Generic;

namespace Dorririo.UI.Shell;

public sealed record StatusNotice(string Description, bool Error, DateTimeOffset PostedUtc);

public sealed class StatusSink
{
    private readonly List<StatusNotice> _notices = [];
    public event Action? Changed;
    public IReadOnlyList<StatusNotice> Notices => _notices;

    public void Publish(string description, bool error = false)
    {
        if (string.IsNullOrWhiteSpace(description)) return;
        // Inserting at index 0 keeps the newest notice first.
        _notices.Insert(0, new StatusNotice(description.Trim(), error, DateTimeOffset.UtcNow));
        Changed?.Invoke();
    }
}
