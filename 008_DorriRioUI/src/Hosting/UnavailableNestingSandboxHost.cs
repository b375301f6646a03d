/*
 * Reports the nesting sandbox as unavailable; running or printing a nest completes at once and
 * does nothing.
 */
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Services;

namespace Dorririo.UI.Hosting;

public sealed class UnavailableNestingSandboxHost : INestingSandboxHost
{
    public bool IsAvailable => false;

    public Task RunAsync( SandboxNest2 nest, IMTypeMSizeCache cache ) => Task.CompletedTask;

    public Task PrintAsync( SandboxNest2 nest, NestingPrintKind kind ) => Task.CompletedTask;
}
