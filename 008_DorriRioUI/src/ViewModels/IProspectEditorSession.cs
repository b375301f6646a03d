/*
 * One hook that attaches a ProspectEditorViewModelBase to this session.
 */
namespace Dorririo.UI.ViewModels;

public interface IProspectEditorSession
{
	void Attach(ProspectEditorViewModelBase viewModel);
}
