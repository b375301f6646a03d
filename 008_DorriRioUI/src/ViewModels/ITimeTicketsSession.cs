/*
 * One hook that attaches a TimeTicketsViewModel to this session.
 */
namespace Dorririo.UI.ViewModels;

public interface ITimeTicketsSession
{
	void Attach(TimeTicketsViewModel viewModel);
}
