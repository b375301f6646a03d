/*
 * Contract exposing the user link sets, all links and active links, with two user-loading calls.
 */
using System.Threading.Tasks;
using Cards.Documents;
using Calteto.Repository;

namespace Cards.Services
{	
	public interface IUserLinkService
	{
		DocumentSet<UserLink> ActiveLinks { get; }
		DocumentSet<UserLink> Links { get; }

		Task EnsureUsersLoaded();
		Task LoadUsers();
	}
}
