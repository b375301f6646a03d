using System;

namespace Cards.Services.Files;

/// <summary>How opening an attachment ended.</summary>
public enum FileOpenOutcome
{
    /// <summary>Opened at its resolved local/network path.</summary>
    OpenedLocally,
    /// <summary>Was not found locally, but opened its job/bid folder's SharePoint site.</summary>
    OpenedOnSharePoint,
    /// <summary>Not found anywhere and there is no SharePoint site. Nothing to show.</summary>
    NotFound,
    /// <summary>Could not be opened.</summary>
    Failed
}

/// <summary>What to open: a local path and/or a SharePoint URL, and whether the target is a folder.</summary>
public sealed record FileOpenRequest
{
    public string? LocalPath { get; init; }

    public string? SharePointUrl { get; init; }

    public bool Folder { get; init; }

    /// <summary>
    /// A plain path request opens as a file, with no SharePoint fallback.
    /// </summary>
    public static FileOpenRequest ForPath(string path) => new() { LocalPath = path };

    public static FileOpenRequest ForFolder(string path, string? sharePointUrl = null) =>
        new() { LocalPath = path, SharePointUrl = sharePointUrl, Folder = true };

    /// <summary>
    /// A SharePoint-only request is always treated as a folder.
    /// </summary>
    public static FileOpenRequest ForSharePoint(string url) => new() { SharePointUrl = url, Folder = true };
}

/// <summary>The outcome of trying to open a shown attachment - see <see cref="FileOpenOutcome" />.</summary>
/// <param name="Outcome">How it ended (<see cref="FileOpenOutcome"/>).</param>
/// <param name="Target">The path or URL it was handed to, or NULL when there was none.</param>
/// <param name="Message">What is missing, or why opening failed; <see langword="null"/> when it opened.</param>
public sealed record FileOpenResult(FileOpenOutcome Outcome, string? Target, string? Message)
{
    /// <summary>Whether something actually opened (locally or on SharePoint).</summary>
    public bool Opened => Outcome is FileOpenOutcome.OpenedLocally or FileOpenOutcome.OpenedOnSharePoint;

    /// <summary>
    /// Message is null for every successful outcome.
    /// </summary>
    public static FileOpenResult Local(string path) => new FileOpenResult(FileOpenOutcome.OpenedLocally, path, default);

    public static FileOpenResult SharePoint(string url) => new(FileOpenOutcome.OpenedOnSharePoint, url, null);

    /// <summary>
    /// With a blank path the message names no path instead of printing empty quotes.
    /// </summary>
    public static FileOpenResult NotFound(string path) => new(FileOpenOutcome.NotFound, path,
        string.IsNullOrWhiteSpace(path) ? "The file or folder was not found, and it has no SharePoint location." : $"\"{path}\" was not found, and it has no SharePoint location.");

    /// <summary>Reported for a link that is neither a job nor a bid, so it has no folder.</summary>
    public static FileOpenResult NoFolder() => new(FileOpenOutcome.NotFound, default, "Only job and bid links have a folder.");

    /// <summary>
    /// Failed outcome with the URL kept as Target so it can be shown or retried.
    /// </summary>
    public static FileOpenResult Blocked(string url) => new(FileOpenOutcome.Failed, url,
        "The browser blocked the new tab. Allow pop-ups for Dorririo and try again.");

    public static FileOpenResult Failed(string target, Exception ex) => new(FileOpenOutcome.Failed, target, $"Could not open \"{target}\": {ex.Message}");
}

/// <summary>How <see cref="IFileSaveService.SaveAsync" /> ended.</summary>
public sealed record FileSaveResult(FileSaveStatus Status, string? Location = null, string? Error = null)
{
    /// <summary>
    /// A single shared instance; the user backing out carries no location or error.
    /// </summary>
    public static FileSaveResult Canceled { get; } = new(FileSaveStatus.Canceled);
}

/// <summary>Outcome of a save. <see cref="FileSaveStatus.Canceled" /> is the user backing out - not an error.</summary>
public enum FileSaveStatus { Saved, Downloaded, Canceled, Failed }
