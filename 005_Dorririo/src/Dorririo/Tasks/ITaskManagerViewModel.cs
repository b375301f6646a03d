/*
 * Gives a task manager view model a get-only DocumentSet of UserLink.
 */
namespace DorriRio.Tasks
{
    using Cards.Documents;
    using Calteto.Repository;

    public interface ITaskManagerViewModel
    {
        DocumentSet<UserLink> UserLinks { get; }
    }
}
