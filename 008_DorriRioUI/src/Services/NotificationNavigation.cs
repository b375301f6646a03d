using Cards.Documents;
using Cards.Services;

using Dorririo.UI.Hosting;
using Dorririo.ViewModels.Abstractions;

namespace Dorririo.UI.Services;

// Opens the document named in a notification.
public sealed class NotificationNavigation : INotificationNavigation
{
    private readonly TaskItemService                 _documents;
    private readonly INavigationService              _navigation;
    private readonly INotificationTaskOpener         _tasks;
    private readonly IQuickSearchDesktop             _desktop;

    public NotificationNavigation(
        TaskItemService            documents,
        INavigationService         navigation,
        INotificationTaskOpener    tasks,
        IQuickSearchDesktop        desktop)
    {
        _documents  = documents;
        _navigation = navigation;
        _tasks      = tasks;
        _desktop    = desktop;
    }

    // The target named in an id, or null when it cannot open anything.
    public static string? TargetLabel(string? id)
    {
        if (string.IsNullOrWhiteSpace(id))
            return null;

        // An id carries its collection before a tilde, as in "bid~b22-0034-01".
        var tilde = id.IndexOf('~');
        if (tilde <= 0 || tilde == id.Length - 1 || string.IsNullOrWhiteSpace(id.Substring(tilde + 1)))
            return null;

        // Prefixes are compared case-sensitively, so "TaskItem" and "WorkScope" must keep that
        // casing while the others are lower case.
        return id.Substring(0, tilde) switch
        {
            "TaskItem"      => "task",
            "bid"           => "bid",
            "job"           => "job",
            "purchaseorder" => "purchase order",
            "workorder"     => "work order",
            "shipper"       => "shipper",
            "WorkScope"     => "scope",
            _               => null
        };
    }

    public async Task<bool> OpenAsync(string? documentId)
    {
        // An id of unknown shape opens nothing.
        if (TargetLabel(documentId) is null)
            return false;

        // Safe because TargetLabel has already confirmed a non-null id with a tilde at position
        // one or later.
        var collection = documentId!.Substring(0, documentId.IndexOf('~'));
        var document =
            collection switch
            {
                "TaskItem"      => (TDocument?)await _documents.LoadAsync(documentId),
                "bid"           => await _documents.LoadAsync<bid>(documentId),
                "job"           => await _documents.LoadAsync<job>(documentId),
                "purchaseorder" => await _documents.LoadAsync<purchaseorder>(documentId),
                "workorder"     => await _documents.LoadAsync<workorder>(documentId),
                "shipper"       => await _documents.LoadAsync<shipper>(documentId),
                "WorkScope"     => await _documents.LoadAsync<WorkScope>(documentId),
                _               => null
            };

        // Not found is a data condition rather than an error: the notification
        // may name a document that has since been deleted or archived.
        if (document is null || document.Id != documentId)
            return false;

        // Tasks open in their edit dialog instead of a page or the desktop shell.
        if (document is TaskItem task)
        {
            await _tasks.OpenAsync(task);
            return true;
        }

        // Prefer the desktop quick-search shell when the host offers one.
        var wrapper = new SearchWrapper(document);

        if (_desktop.IsAvailable)
        {
            await _desktop.OpenAsync(wrapper);
            return true;
        }

        // No desktop shell: route to the document's page instead.
        var shown     = Uri.EscapeDataString(wrapper.Number ?? string.Empty);
        // A job or bid without a number has no route and returns false; the other kinds still
        // route, even with an empty number.
        var target =
            document switch
            {
                job      when shown.Length is > 0 => $"/job/{shown}",
                bid      when shown.Length is > 0 => $"/bid/{shown}",
                purchaseorder                     => $"/po/{shown}",
                workorder                         => $"/wo/{shown}",
                shipper                           => $"/shipper/{shown}",
                WorkScope                         => $"/scope/{Uri.EscapeDataString(documentId)}",
                _                                 => null
            };

        if (target is null)
            return false;

        // The return value reports that navigation was requested; tab-open failures are handled
        // inside the navigation service.
        await _navigation.NavigateToAsync(target);

        return true;
    }
}
