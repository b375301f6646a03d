/*
 * Creates a Teams channel for a job after the user confirms it in a dialog. The year in the job
 * number is used to suggest a team, and a default channel name is built from the job number,
 * customer and job name. The dialog lets the user choose the team and edit the name. Cancelling
 * returns a cancel result, and a selection without a team id returns a failure.
 */
using Cards.Documents;
using Cards.Graph;
using Cards.Graph.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using DevExpress.Mvvm.DataAnnotations;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Jobs;

public static class TeamsChannelWorkflow
{
    public static async Task<TeamsChannelCreateResult> PromptAndCreateAsync(IJob job, Calteto.Repository.ILocator locator,
        string? customerDisplayName = null)
    {
        var graph = locator.Current.Resolve<TeamsGraphService>();
        var creator = new JobTeamsChannelService(graph);
        var year = TeamsChannelLogic.GetYearFromJobNumber(job.number);
        // The list is materialized once, so the match, the view and the empty check all use the
        // same teams.
        var teams = (await graph.ListTeams()).ToList();
        var match = TeamsChannelLogic.FindJobTeam(teams, year);
        var name = TeamsChannelLogic.BuildChannelName(job.number, customerDisplayName ?? TeamsChannelLogic.CustomerDisplayName(job), job.name);
        var view = new TeamsChannelCreator(graph, teams, match, name);
        // An empty list still opens the dialog, with an error explaining why nothing can be
        // selected.
        if (teams.Count == 0)
            view.Errors = new List<string> { "No Teams were returned, so there is nothing to select." };

        var dialog = await DialogViewModel.ShowViewOkCancelAsync(view, locator, null, view.CanSucceed);
        if (!dialog.DialogResult)
            return TeamsChannelCreateResult.Cancel();
        if (view.SelectedItem is not Team selectedTeam || string.IsNullOrWhiteSpace(selectedTeam.Id))
            return TeamsChannelCreateResult.Failed("Must Select Team");

        // The `as` cast yields null if the edited value is not a string.
        var channelName = view.nameValue.Value as string;
        // The request carries the caller's customerDisplayName as given, possibly null, not the
        // name derived from the job.
        return await creator.CreateForJobAsync(job, new TeamsChannelCreateRequest
        {
            TeamId = selectedTeam.Id,
            ChannelName = channelName,
            CustomerDisplayName = customerDisplayName
        });
    }
}
