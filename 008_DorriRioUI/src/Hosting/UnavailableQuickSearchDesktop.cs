using System.Threading.Tasks;

namespace Dorririo.UI.Hosting;

/// <summary>
/// Right-click desktop commands need an operating-system shell. Unavailable
/// hosts simply do not register the command, so the portal pages can be run in
/// a browser for development without carrying Windows process-launch behavior.
/// </summary>
public sealed class UnavailableQuickSearchDesktop : IQuickSearchDesktop
{
    /// <summary>
    /// Reporting false is what keeps the command unregistered, so the open methods below are never
    /// expected to be reached on this host.
    /// </summary>
    public bool IsAvailable => false;

    /// <summary>
    /// Each open completes immediately and does nothing, so a stray call cannot fail.
    /// </summary>
    public Task OpenAsync(Cards.Documents.SearchWrapper row) => Task.CompletedTask;
    public Task OpenFolderAsync(Cards.Documents.SearchWrapper row) => Task.CompletedTask;
    public Task OpenTakeoffAsync(Cards.Documents.SearchWrapper row) => Task.CompletedTask;
}
