/*
 * Gives async access to users and their links, the company and the recent history, and saves that
 * history, with a locator from IHaveLocator.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using Calteto.Repository;

namespace Cards.Documents
{
    public interface IUserService : IHaveLocator
    {
        Task<IEnumerable<UserLink>> ActiveLinks();
        Task<Company> Company();
        Task<IEnumerable<UserLink>> Links();
        Task<user> Me();
        Task<UserRecentHistory> RecentHistory();
        Task<IEnumerable<user>> Users();
        Task SaveRecentHistory(UserRecentHistory his);
    }
}
