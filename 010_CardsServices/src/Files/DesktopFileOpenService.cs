/*
 * Opens a local path or web URL through a shell launcher and returns the outcome as a
 * FileOpenResult instead of throwing. DesktopFileOpenService tries each request in a fixed order:
 * a web URL in the local-path slot, then an existing directory, then an existing file (or the
 * folder holding it when a folder is asked for), then a web URL from the request or derived from
 * the path, and finally NotFound. The FileOpenFeedback extensions hand results that did not open
 * and carry a message to a notifier, which can be resolved from a locator's current provider.
 * Files() on a locator falls back to UnregisteredFileOpenService, whose open methods return a
 * Failed result.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Calteto.Repository;

namespace Cards.Services.Files;

/// <summary>
/// Backs ILocalFileSystem with existence checks against the real disk.
/// </summary>
[ExcludeFromCodeCoverage]
public sealed class PhysicalLocalFileSystem : ILocalFileSystem
{
    public bool FileExists(string path) => System.IO.File.Exists(path);

    public bool DirectoryExists(string path) => System.IO.Directory.Exists(path);
}

public sealed class DesktopFileOpenService : IFileOpenService
{
    private readonly IShellLauncher _launcher;
    private readonly ILocalFileSystem _files;

    public DesktopFileOpenService(IShellLauncher launcher, ILocalFileSystem files)
    {
        _launcher = launcher ?? throw new ArgumentNullException(nameof(launcher));
        _files = files ?? throw new ArgumentNullException(nameof(files));
    }

    /// <summary>
    /// Always true here, while the unregistered fallback reports false.
    /// </summary>
    public bool CanOpenLocal => true;

    public Task<FileOpenResult> OpenAsync(string path, CancellationToken ct = default)
        => OpenAsync(FileOpenRequest.ForPath(path), ct);

    public Task<FileOpenResult> OpenFolderAsync(string path, CancellationToken ct = default)
        => OpenAsync(FileOpenRequest.ForFolder(path), ct);

    /// <summary>
    /// The open runs synchronously and is wrapped in a completed task, so cancellation is checked
    /// once, before anything is launched.
    /// </summary>
    public Task<FileOpenResult> OpenAsync(FileOpenRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        ct.ThrowIfCancellationRequested();

        return Task.FromResult(Open(request));
    }

    private FileOpenResult Open(FileOpenRequest request)
    {
        // Trimming can leave an empty string, and a null LocalPath stays null; both skip the disk
        // checks and go straight to the URL fallback.
        var path = request.LocalPath?.Trim();

        // A web URL sitting in the local-path slot still has to open.
        if (SharePointLinks.IsWebUrl(path))
            return OpenUrl(path!);

        if (!string.IsNullOrEmpty(path))
        {
            // Directories are checked before files, so a path naming a folder opens that folder
            // even when request.Folder is false.
            if (_files.DirectoryExists(path))
                return Launch(path, () => _launcher.OpenFolder(path));

            if (_files.FileExists(path))
            {
                if (!request.Folder)
                    return Launch(path, () => _launcher.OpenFile(path));

                // For a folder request on an existing file, the containing folder is opened, e.g.
                // C:\a\b.txt gives C:\a; an empty or null folder falls through to the URL
                // fallback.
                var folder = System.IO.Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder))
                    return Launch(folder, () => _launcher.OpenFolder(folder));
            }
        }

        // An explicit SharePointUrl on the request wins over a URL derived from the local path.
        var url = FirstWebUrl(request.SharePointUrl) ?? SharePointLinks.TryFromLocalPath(path);
        if (url != null)
            return OpenUrl(url);

        // NotFound receives the trimmed path, which may be null or empty.
        return FileOpenResult.NotFound(path);
    }

    /// <summary>
    /// Launcher exceptions become Failed results, and success is reported as the SharePoint kind
    /// for any web URL.
    /// </summary>
    private FileOpenResult OpenUrl(string url)
    {
        url = url.Trim();
        try
        {
            _launcher.OpenUrl(url);
            return FileOpenResult.SharePoint(url);
        }
        catch (Exception ex)
        {
            return FileOpenResult.Failed(url, ex);
        }
    }

    /// <summary>
    /// The result names the path that was launched, which is the parent folder in the
    /// folder-of-file case.
    /// </summary>
    private static FileOpenResult Launch(string path, Action launch)
    {
        try
        {
            launch();
            return FileOpenResult.Local(path);
        }
        catch (Exception ex)
        {
            return FileOpenResult.Failed(path, ex);
        }
    }

    /// <summary>
    /// Returns the URL trimmed only when it is a web URL, so a blank or non-web SharePointUrl lets
    /// TryFromLocalPath run.
    /// </summary>
    private static string? FirstWebUrl(string? url)
    {
        if (!SharePointLinks.IsWebUrl(url))
            return null;

        return url!.Trim();
    }
}

public static class FileOpenFeedback
{
    /// <summary>
    /// Only a result that did not open and has a non-blank message counts; a null result never
    /// does.
    /// </summary>
    public static bool NeedsMessage(this FileOpenResult? result)
        => result != null && !result.Opened && !string.IsNullOrWhiteSpace(result.Message);

    public static FileOpenResult? ShowIfNotOpened(this FileOpenResult? result, IFileOpenNotifier? notifier)
    {
        if (!result.NeedsMessage())
            return result;

        if (notifier == null)
            return result;

        // Notifier exceptions are swallowed so that showing feedback cannot replace the result
        // being returned.
        try
        {
            notifier.Show(result!);
        }
        catch
        {
        }

        return result;
    }

    public static FileOpenResult? ShowIfNotOpened(this FileOpenResult? result, ILocator? loc)
        => result.ShowIfNotOpened(Notifier(loc));

    /// <summary>
    /// ConfigureAwait(true) resumes on the caller's synchronization context before the notifier is
    /// called.
    /// </summary>
    public static async Task<FileOpenResult?> ShowIfNotOpened(this Task<FileOpenResult> open, IFileOpenNotifier? notifier)
        => (await open.ConfigureAwait(true)).ShowIfNotOpened(notifier);

    public static async Task<FileOpenResult?> ShowIfNotOpened(this Task<FileOpenResult> open, ILocator? loc)
        => (await open.ConfigureAwait(true)).ShowIfNotOpened(loc);

    /// <summary>
    /// An InvalidOperationException during resolution is treated as no notifier, so no message is
    /// shown.
    /// </summary>
    private static IFileOpenNotifier? Notifier(ILocator? loc)
    {
        try
        {
            return loc?.Current?.GetService<IFileOpenNotifier>();
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }
}

public static class FileOpenLocatorExtensions
{
    /// <summary>
    /// A null locator, a null Current provider or an unregistered service all fall back to the
    /// shared unregistered instance.
    /// </summary>
    public static IFileOpenService Files(this ILocator loc)
        => loc?.Current?.GetService<IFileOpenService>() ?? UnregisteredFileOpenService.Instance;
}

public sealed class UnregisteredFileOpenService : IFileOpenService
{
    public static readonly UnregisteredFileOpenService Instance = new();

    private UnregisteredFileOpenService()
    {
    }

    public bool CanOpenLocal => false;

    public Task<FileOpenResult> OpenAsync(string path, CancellationToken ct = default)
        => OpenAsync(FileOpenRequest.ForPath(path), ct);

    public Task<FileOpenResult> OpenFolderAsync(string path, CancellationToken ct = default)
        => OpenAsync(FileOpenRequest.ForFolder(path), ct);

    /// <summary>
    /// A null request is tolerated; the Failed result names LocalPath, or SharePointUrl when
    /// LocalPath is null.
    /// </summary>
    public Task<FileOpenResult> OpenAsync(FileOpenRequest request, CancellationToken ct = default)
        => Task.FromResult(FileOpenResult.Failed(request?.LocalPath ?? request?.SharePointUrl,
            new InvalidOperationException("This app has no file open service registered.")));
}
