/*
 * Wraps calls to one JavaScript module reached through IJSRuntime, importing the module on the
 * first call that needs it and caching the reference for later calls. Arm, focus, popover,
 * bind-Tab and commit-Tab calls import on demand. Disarm and unbind call into the module only when
 * it is already loaded, so they never trigger an import. Disposal releases the cached module.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Dorririo.UI.Components.Grid;

/// <summary>
/// Typed calls into <c>SylanexRowEditGate.razor.js</c>. The module is imported
/// on first use.
/// </summary>
public sealed class SylanexGridInterop : IAsyncDisposable
{
    private readonly IJSRuntime js;

    public const string ModulePath = "./_content/Dorririo.UI/Components/Grid/SylanexRowEditGate.razor.js";

    private IJSObjectReference? _module;

    public SylanexGridInterop(IJSRuntime js)
    {
        this.js = js;
    }

    /// <summary>
    /// The first call awaits the JS "import" of ModulePath and stores the result, so later calls
    /// reuse the cached reference.
    /// </summary>
    private async ValueTask<IJSObjectReference> Module() =>
        _module ??= await js.InvokeAsync<IJSObjectReference>("import", ModulePath);

    public async ValueTask ArmAsync(ElementReference root, DotNetObjectReference<SylanexRowEditGate> reference)
    {
        var module = await Module();
        await module.InvokeVoidAsync("arm", root, reference);
    }

    public async ValueTask DisarmAsync(ElementReference root)
    {
        // Calls only when a module is loaded, so teardown never imports the module just to disarm.
        if (_module is not null)
        {
            await _module.InvokeVoidAsync("disarm", root);
        }
    }

    public async ValueTask<bool> FocusInsideAsync(ElementReference root)
    {
        var module = await Module();
        return await module.InvokeAsync<bool>("focusInside", root);
    }

    public async ValueTask<bool> PopoverOpenAsync()
    {
        var module = await Module();
        return await module.InvokeAsync<bool>("popoverOpen");
    }

    public async ValueTask FocusAsync(ElementReference root, string field)
    {
        var module = await Module();
        await module.InvokeVoidAsync("focusInput", root, field);
    }

    public async ValueTask FocusEditorAsync(ElementReference root)
    {
        var module = await Module();
        await module.InvokeVoidAsync("focusEditor", root);
    }

    /// <summary>
    /// Generic so any component can pass its own reference, as the dropdown editor does with a
    /// reference to itself.
    /// </summary>
    public async ValueTask BindSelectTabAsync<T>(ElementReference root, DotNetObjectReference<T> reference) where T : class
    {
        var module = await Module();
        await module.InvokeVoidAsync("bindSelectTab", root, reference);
    }

    public async ValueTask UnbindSelectTabAsync(ElementReference root)
    {
        if (_module is not null)
        {
            await _module.InvokeVoidAsync("unbindSelectTab", root);
        }
    }

    public async ValueTask CommitDropdownTabAsync<T>(ElementReference root, bool backwards, DotNetObjectReference<T> reference) where T : class
    {
        var module = await Module();
        await module.InvokeVoidAsync("commitDropdownTab", root, backwards, reference);
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            if (_module is not null)
            {
                // JSDisconnectedException is swallowed so disposal completes after the circuit has
                // dropped.
                await _module.DisposeAsync();
            }
        }
        catch (JSDisconnectedException)
        {
            // circuit already gone
        }
    }
}
