/*
 * One hook that attaches a UserManagerViewModel to this session.
 */
namespace Dorririo.UI.ViewModels;

public interface IUsersSession
{
	void Attach(UserManagerViewModel viewModel);
}
