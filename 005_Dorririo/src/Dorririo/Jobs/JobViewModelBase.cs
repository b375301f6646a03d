/*
 * Base view model for job screens: subclasses supply the current job through GetCurrentJob, and
 * the base opens that job's folder. OpenJobFolder runs the open under Busy, and FileOpenFeedback
 * reports when the folder does not open.
 */
using Cards.Documents;
using Cards.Services.Files;
using DorriRio.Services;
using System.IO;
using Calteto.Repository;

namespace DorriRio.Jobs;

public abstract class JobViewModelBase : CardsSyncViewModelBase
{
    protected JobViewModelBase(ILocator loc) : base(loc)
    {
    }

    protected abstract jobVM? GetCurrentJob();

    public Task OpenFolderAsync()
    {
        jobVM? job = GetCurrentJob();
        if (job is null)
        {
            // With no current job a completed task is returned, so callers can await either way.
            return Task.CompletedTask;
        }
        return FileOpenFeedback.ShowIfNotOpened(job.OpenFolderAsync(), Locator);
    }

    public void OpenJobFolder()
    {
        Busy(OpenFolderAsync);
    }

    protected async Task SetJobFolder(jobVM? j)
    {

        if (j is not null)
        {
            await j.FindFolder();
        }
    }

    /// <summary>
    /// Searches the configured search folder, or an empty path when that setting is null, for a
    /// directory matching the job number. Returns the full path when one is found and exists,
    /// otherwise null; any exception is sent through Locator.SendError and also yields null.
    /// </summary>
    async Task<string?> FindFolder(job j)
    {
        try
        {
            string jobNumber = j.number;
            string folderLocation = Locator.Current.LocalSettings().SearchFolderLocation ?? string.Empty;

            FolderSearchService2 service = new();


            DirectoryInfo? info = await service.FindDirectoryAsync(folderLocation, jobNumber);
            if (info is not null && info.Exists)
            {
                return info.FullName;
            }

        }
        catch (Exception ex)
        {
            await Locator.SendError(ex);
        }
        return null;
    }


}
