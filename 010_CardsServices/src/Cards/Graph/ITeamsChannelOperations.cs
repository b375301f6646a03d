using System.Collections.Generic;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Graph.Models;

namespace Cards.Graph
{
    /// <summary>
    /// Graph operations on Teams and their channels.
    /// </summary>
    public interface ITeamsChannelOperations
    {
        /// <summary>
        /// Lists the teams visible to the Graph account.
        /// </summary>
        Task<IReadOnlyList<Team>> ListTeamsAsync();

        /// <summary>
        /// Each year's jobs live on their own team, hence the year argument.
        /// </summary>
        Task<Team?> FindJobTeamAsync(int year);

        Task<IReadOnlyList<Channel>> ListChannelsAsync(string teamId);

        /// <summary>
        /// The result reports whether the channel was created or already there.
        /// </summary>
        Task<TeamsChannelMutationResult> CreateChannelAsync(string teamId, string channelName, string description);

        /// <summary>
        /// Returns whether the folders are in place, the folders created and those already there, and a warning when not.
        /// </summary>
        Task<(bool Succeeded, string[] CreatedFolders, string[] AlreadyExistedFolders, string? Warning)> EnsureStandardJobFoldersAsync(
            string teamId,
            string channelId,
            IEnumerable<JobFolderNode> folders);
    }
}
