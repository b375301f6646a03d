/*
 * Carries out the open actions for task glue links in the web UI. Opening a link navigates to the
 * route built for the glue. Opening its folder looks up the SharePoint folder and hands it to the
 * file open service. OpenFolderAsync passes the resulting FileOpenResult to FileOpenFeedback
 * together with the optional notifier.
 */
using Cards.Documents;
using Cards.Services.Files;
using Dorririo.UI.Components;
using Dorririo.UI.Services;
using Dorririo.ViewModels.Abstractions;
using Calteto.Repository;

namespace Dorririo.UI.Tasks;

public sealed class WebTaskDocumentActions : ITaskDocumentActions
{
    private readonly INavigationService _navigation;
    private readonly IFileOpenService _files;
    private readonly IFileOpenNotifier? _notifier;

    public WebTaskDocumentActions(INavigationService navigation, IFileOpenService files,
        IFileOpenNotifier? notifier = null)
    {
        _navigation = navigation;
        _files = files;
        _notifier = notifier;
    }

    public bool CanOpenFolder(Glue glue)
    {
        return SharePointFolderLookup.HasFolder(glue);
    }

    public Task OpenAsync(Glue glue, ILocator? locator)
    {
        var route = TaskGlueRoutes.ForGlue(glue);
        // An empty route means the glue has nowhere to go, so nothing happens and the returned
        // task is already complete.
        if (route.Length > 0)
        {
            // For submittal links, the job number is read from the number line of the display text
            // and queued with the link id before navigating. If no number is found, navigation
            // still goes ahead.
            if (glue.LinkToId?.StartsWith("jobSubmittal~", StringComparison.Ordinal) == true)
            {
                var number = SubmittalOpenRequests.JobNumberFromGlue(
                    TaskGlueSearch.NumberLine(glue.DisplayText));
                if (number != null)
                    SubmittalOpenRequests.Request(number, glue.LinkToId);
            }

            _navigation.NavigateTo(route);
        }

        return Task.CompletedTask;
    }

    public Task OpenFolderAsync(Glue glue, ILocator? locator)
    {
        return FileOpenFeedback.ShowIfNotOpened(OpenFolderResultAsync(glue, locator), _notifier);
    }

    internal async Task<FileOpenResult> OpenFolderResultAsync(Glue glue, ILocator? locator)
    {
        if (!SharePointFolderLookup.HasFolder(glue))
            return FileOpenResult.NoFolder();

        // For job links on the browser service, the lookup is passed as a delegate, so the folder
        // search runs inside OpenWhenFoundAsync rather than before it.
        if (SharePointFolderLookup.IsJobLink(glue)
            && _files is BrowserFileOpenService browser)
        {
            return await browser.OpenWhenFoundAsync(
                () => SharePointFolderLookup.GlueFolderAsync(glue, locator));
        }

        var folder = await SharePointFolderLookup.GlueFolderAsync(glue, locator);

        // A folder lookup that finds nothing becomes NotFound without a call to the file service.
        return folder == null
            ? FileOpenResult.NotFound(null)
            : await _files.OpenAsync(FileOpenRequest.ForSharePoint(folder));
    }
}
