using Microsoft.JSInterop;

namespace Dorririo.Clock.UI;

// This class provides an example of how JavaScript functionality can be wrapped
// in a .NET class for easy consumption. The associated JavaScript module is
// loaded on demand when first needed.
//
// This class can be registered as scoped DI service and then injected into Blazor
// components for use.

public class DorririoJsInterop : IAsyncDisposable
{
    private readonly Lazy<Task<IJSObjectReference>> moduleTask;

    public DorririoJsInterop(IJSRuntime jsRuntime)
    {
        // Lazy import: the module loads on the first Prompt call and is shared by later calls.
        moduleTask = new(() => jsRuntime.InvokeAsync<IJSObjectReference>(
            "import", "./_content/Dorririo.Clock.UI/exampleJsInterop.js").AsTask());
    }

    public async ValueTask<string> Prompt(string message)
    {
        var module = await moduleTask.Value;
        return await module.InvokeAsync<string>("showPrompt", message);
    }

    public async ValueTask DisposeAsync()
    {
        // Dispose only a module that was requested; otherwise disposing would start an import just
        // to throw it away.
        if (moduleTask.IsValueCreated)
            await (await moduleTask.Value).DisposeAsync();
    }
}
