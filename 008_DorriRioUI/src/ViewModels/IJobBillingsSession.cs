/*
 * One hook that attaches a JobBillingsManagerViewModel to this session.
 */
namespace Dorririo.UI.ViewModels;

public interface IJobBillingsSession
{
	void Attach(JobBillingsManagerViewModel viewModel);
}
