/*
 * Declares a host with an IsAvailable flag that runs a SandboxNest2 nest with a size cache or
 * prints it.
 */
using Cards.Documents;
using Cards.Services;

namespace Dorririo.UI.Hosting;

/// <summary>Sandbox cut/print launch for Nesting Shapes.</summary>
public interface INestingSandboxHost
{
    bool IsAvailable { get; }
    Task RunAsync(SandboxNest2 nest, IMTypeMSizeCache cache);
    Task PrintAsync(SandboxNest2 nest, NestingPrintKind kind);
}

/// <summary>
/// Picks which print route PrintAsync takes for the nest.
/// </summary>
public enum NestingPrintKind
{
    Preview,
    Print,
    Pdf,
    Design,
}
