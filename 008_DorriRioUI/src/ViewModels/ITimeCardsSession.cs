/*
 * One hook that attaches a TimeCardViewModel to this session.
 */
namespace Dorririo.UI.ViewModels;

public interface ITimeCardsSession
{
	void Attach(TimeCardViewModel viewModel);
}
