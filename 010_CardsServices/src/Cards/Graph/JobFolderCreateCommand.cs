/*
 * Creates a job's missing Teams channel folders on demand and turns every outcome into a
 * JobFolderCreateCommandResult that tells success, a channel folder that is not available yet, and
 * failure apart. ExecuteAsync checks, in order, that a job is present, that it carries both a team
 * id and a channel id, and that the saved folder tree has a named folder. Only after those checks
 * does it call EnsureStandardJobFoldersAsync. A failed ensure whose warning passes
 * IsChannelFolderNotReady becomes the not-found result instead of a failure, so callers can offer
 * a retry.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cards.Documents;

namespace Cards.Graph;

/// <summary>
/// Identifies the job toolbar command that creates the current job's missing Teams folders on demand.
/// </summary>
public static class JobFolderCreateCommand
{
    /// <summary>
    /// JobTeamsChannelService.ChannelFolderNotReadyMessage shares this text, and every NotFound
    /// result carries it.
    /// </summary>
    public const string ChannelFolderNotFoundMessage = "Teams channel folder not found yet; create the channel or try again in a minute";

    public static bool CanExecute(IJob job) => job != null;

    /// <summary>
    /// Runs the idempotent Teams folder creation path and maps its outcome to transient-not-found, success, or failure.
    /// </summary>
    public static async Task<JobFolderCreateCommandResult> ExecuteAsync(
        IJob job,
        ITeamsChannelOperations operations,
        IEnumerable<JobFolderNode>? folders)
    {
        // A null operations argument throws, while a null job only returns a Failed result.
        ArgumentNullException.ThrowIfNull(operations);
        if (!CanExecute(job))
            return JobFolderCreateCommandResult.Failed("No job is loaded.");

        // Blank team or channel ids give the same not-found outcome as a not-ready warning from
        // the ensure call.
        if (string.IsNullOrWhiteSpace(job!.TeamId) || string.IsNullOrWhiteSpace(job.TeamChannelId))
            return JobFolderCreateCommandResult.NotFound();

        // This check runs before any remote call, so nothing is sent when no folder template is
        // saved.
        if (!JobFolderTree.HasNamedFolder(folders))
            return JobFolderCreateCommandResult.Failed(
                "No job folders are saved in settings. Open Admin → Job Folders, choose Load from template folder, and save.");

        try
        {
            var ensured = await operations.EnsureStandardJobFoldersAsync(job.TeamId, job.TeamChannelId, folders);
            // The not-ready test applies only to failures, so a succeeded result with a matching
            // warning still reaches Ok.
            if (!ensured.Succeeded && IsChannelFolderNotReady(ensured.Warning))
                return JobFolderCreateCommandResult.NotFound();

            if (!ensured.Succeeded)
                return JobFolderCreateCommandResult.Failed(string.IsNullOrWhiteSpace(ensured.Warning) ? "The job folders could not be created." : ensured.Warning!);

            // Null lists count as zero. For example, created null and existing holding 4 names
            // gives "already in place" with counts 0 and 4.
            var created = ensured.CreatedFolders ?? Array.Empty<string>();
            var existing = ensured.AlreadyExistedFolders ?? Array.Empty<string>();
            return JobFolderCreateCommandResult.Ok(
                created.Length > 0 ? $"Created {created.Length} folders in the job channel." : "Job channel folders are already in place.",
                created.Length,
                existing.Length);
        }
        catch (Exception)
        {
            // The exception detail is dropped, and the message matches a failed ensure that has no
            // warning.
            return JobFolderCreateCommandResult.Failed("The job folders could not be created.");
        }
    }

    /// <summary>
    /// Matches any one of four phrases as a case-insensitive substring of the warning, so "Library
    /// Root missing" gives true. A null or blank warning is never treated as not ready.
    /// </summary>
    public static bool IsChannelFolderNotReady(string? warning)
    {
        if (string.IsNullOrWhiteSpace(warning))
            return false;

        return warning.Contains("not ready", StringComparison.OrdinalIgnoreCase)
            || warning.Contains("library root", StringComparison.OrdinalIgnoreCase)
            || warning.Contains("channel id is required", StringComparison.OrdinalIgnoreCase)
            || warning.Contains("FolderLocationUnknown", StringComparison.OrdinalIgnoreCase);
    }
}

/// <summary>
/// Outcome of ExecuteAsync. Ok sets Succeeded, NotFound sets ChannelFolderMissing, and Failed
/// leaves both false. Only Ok sets the counts.
/// </summary>
public sealed class JobFolderCreateCommandResult
{
    public bool Succeeded { get; init; }
    public bool ChannelFolderMissing { get; init; }
    public string Message { get; init; } = string.Empty;
    public int CreatedCount { get; init; }
    public int AlreadyExistedCount { get; init; }

    public static JobFolderCreateCommandResult Ok(string message, int created, int alreadyExisted) =>
        new() { Succeeded = true, Message = message, CreatedCount = created, AlreadyExistedCount = alreadyExisted };

    public static JobFolderCreateCommandResult NotFound() =>
        new() { ChannelFolderMissing = true, Message = JobFolderCreateCommand.ChannelFolderNotFoundMessage };

    public static JobFolderCreateCommandResult Failed(string message) =>
        new() { Message = message };
}
