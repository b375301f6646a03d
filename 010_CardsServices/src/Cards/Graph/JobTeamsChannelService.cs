/*
 * Creates a Teams channel for a job and writes the resulting team and channel ids back onto the
 * job. CreateForJobAsync rejects a missing job or one that already has a channel id, resolves the
 * team, then takes or builds the channel name and validates it before asking the operations to
 * create the channel. When creation fails with a name-already-exists error, it adopts the team's
 * existing channel of that name, so a repeat call after an earlier partial run still links the
 * job. LoadSavedFoldersAsync separately reads the company's saved job folder template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Graph.Models;
using Calteto.Repository;

namespace Cards.Graph;

public class JobTeamsChannelService
{
    public const string DefaultDescription = "Job channel created from Dorririo";
    /// <summary>
    /// Callers of this service see the same text as the folder command.
    /// </summary>
    public const string ChannelFolderNotReadyMessage = JobFolderCreateCommand.ChannelFolderNotFoundMessage;

    private readonly ITeamsChannelOperations _operations;

    public JobTeamsChannelService(ITeamsChannelOperations operations)
    {
        _operations = operations ?? throw new ArgumentNullException(nameof(operations));
    }

    public async Task<TeamsChannelCreateResult> CreateForJobAsync(IJob job, TeamsChannelCreateRequest? request = null)
    {
        // A default request lets every field fall back: team lookup, built name and default
        // description.
        request ??= new TeamsChannelCreateRequest();
        if (job is null)
            return TeamsChannelCreateResult.Failed("No job is selected.");

        if (TeamsChannelLogic.JobAlreadyHasChannel(job))
            return TeamsChannelCreateResult.Failed("This job already has a Teams channel.");

        var team = await ResolveTeamAsync(job, request.TeamId);
        if (team is null || string.IsNullOrWhiteSpace(team.Id))
            return TeamsChannelCreateResult.Failed("Could not find a suitable yearly JOB team in Microsoft Teams.");

        // Only null falls back here, so an explicit empty CustomerDisplayName is kept and passed
        // on to BuildChannelName.
        var customerName = request.CustomerDisplayName ?? TeamsChannelLogic.CustomerDisplayName(job);
        // A supplied name is only trimmed, not sanitized, so it can fail the validation below. A
        // built name is already sanitized.
        var channelName = string.IsNullOrWhiteSpace(request.ChannelName)
            ? TeamsChannelLogic.BuildChannelName(job.number, customerName, job.name)
            : request.ChannelName!.Trim();

        var validationIssues = TeamsChannelLogic.ValidateChannelName(channelName);
        if (validationIssues.Count > 0)
            return TeamsChannelCreateResult.Failed(string.Join(" ", validationIssues));

        var description = string.IsNullOrWhiteSpace(request.Description) ? DefaultDescription : request.Description!;
        var created = await _operations.CreateChannelAsync(team.Id, channelName, description);
        if (!created.Succeeded || created.Channel is null || string.IsNullOrWhiteSpace(created.Channel.Id))
        {
            // Recovery runs only for name conflicts. Any other error falls through to the failure
            // below with the operation's error text.
            if (TeamsChannelLogic.IsNameAlreadyExistsError(created.Error))
            {
                var channels = await _operations.ListChannelsAsync(team.Id);
                var existing = TeamsChannelLogic.FindChannelByName(channels, channelName);
                if (existing is not null && !string.IsNullOrWhiteSpace(existing.Id))
                    created = TeamsChannelMutationResult.Ok(existing);
            }
        }

        if (!created.Succeeded || created.Channel is null || string.IsNullOrWhiteSpace(created.Channel.Id))
            return TeamsChannelCreateResult.Failed(string.IsNullOrWhiteSpace(created.Error) ? "Failed to create Teams channel." : created.Error!);

        // The job changes only once a channel with a non-blank id is in hand, so a failed call
        // leaves the job untouched.
        TeamsChannelLogic.ApplyChannelToJob(job, team.Id, created.Channel);

        return TeamsChannelCreateResult.Ok(created.Channel, team.Id);
    }

    private async Task<Team?> ResolveTeamAsync(IJob job, string? teamId)
    {
        // A supplied team id skips every lookup. The Team is built with just that Id.
        if (!string.IsNullOrWhiteSpace(teamId))
            return new Team { Id = teamId };

        // Team lookup runs in two steps: first FindJobTeamAsync for the year, then a scan of all
        // teams by display name through FindJobTeam.
        var year = TeamsChannelLogic.GetYearFromJobNumber(job.number);
        var found = await _operations.FindJobTeamAsync(year);
        if (found is not null)
            return found;

        var teams = await _operations.ListTeamsAsync();
        return TeamsChannelLogic.FindJobTeam(teams, year);
    }

    public static async Task<IEnumerable<JobFolderNode>?> LoadSavedFoldersAsync(ILocator locator)
    {
        if (locator is null) return null;
        try
        {
            var company = await IDocumentAutoLocatorEX.GetCompany(locator);
            return company?.JobFolderTemplate;
        }
        catch (Exception ex)
        {
            // Reporting the error may itself throw. That is swallowed so the method still returns
            // null, as it does for a null locator or company.
            try { await locator.SendErrorAsync(ex); } catch { }
            return null;
        }
    }
}
