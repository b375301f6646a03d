/*
 * One hook that attaches a NestingSandboxViewModel to this session.
 */
namespace Dorririo.UI.ViewModels;

public interface INestingSandboxSession
{
    void Attach(NestingSandboxViewModel viewModel);
}
