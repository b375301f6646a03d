/*
 * One hook that attaches a StandardJobRequirementsViewModel to this session.
 */
namespace Dorririo.UI.ViewModels;

public interface IStandardJobRequirementsSession
{
    void Attach(StandardJobRequirementsViewModel viewModel);
}
