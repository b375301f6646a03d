/*
 * Gives components access to two JS modules, each loaded lazily by importing a script and calling
 * an export that returns the object whose functions are invoked. Construction starts loading the
 * interop module at once to register this instance, so the script's resize callbacks arrive in
 * WindowResize and are republished on WindowResizeNotifications. The element helpers (width, fill
 * height, bold, inner HTML, focus, select, blur) call the functions module; most catch JS errors
 * and fall back to a default such as false or an empty string. DisposeAsync releases whichever
 * modules were created.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;

namespace Calteto.Blazor;

public class CaltetoJsInterop : IAsyncDisposable
{
    /// <summary>
    /// Each Lazy starts its import only on the first Value access; every later caller awaits that
    /// same task, so each module is imported once per instance.
    /// </summary>
    private readonly Lazy<Task<IJSObjectReference>> functionsTask;
    private readonly Lazy<Task<IJSObjectReference>> interopTask;
    private Subject<double> windowResize = new Subject<double>();

    public CaltetoJsInterop(IJSRuntime jsRuntime)
    {
        functionsTask = new Lazy<Task<IJSObjectReference>>(() => this.GetFunctionsModule(jsRuntime));
        interopTask = new Lazy<Task<IJSObjectReference>>(() => this.GetInteropModule(jsRuntime));
        // Not awaited: construction returns at once while the interop module loads and registers
        // this instance in the background.
        WatchWindowResize();
    }

    private async Task WatchWindowResize()
    {
        IJSObjectReference module = await interopTask.Value;
        if (module is not null)
            await module.InvokeVoidAsync("watchWindowResize", DotNetObjectReference.Create(this));
    }
    [JSInvokable]
    public void WindowResize()
    {
        // Emits 0 as a bare signal; the value carries no size, so subscribers measure whatever
        // they need themselves.
        windowResize.OnNext(0);
    }

    public IObservable<double> WindowResizeNotifications => windowResize;

    private async Task<IJSObjectReference> GetFunctionsModule(IJSRuntime jsRuntime)
    {
        var module = await jsRuntime.InvokeAsync<IJSObjectReference>(
            "import", "./_content/Calteto.Blazor/caltetoJSFunctions.js");
        return await module.InvokeAsync<IJSObjectReference>("getCaltetoFunctions");
    }
    private async Task<IJSObjectReference> GetInteropModule(IJSRuntime jsRuntime)
    {
        var module = await jsRuntime.InvokeAsync<IJSObjectReference>(
            "import", "./_content/Calteto.Blazor/caltetoJSInterop.js");
        return await module.InvokeAsync<IJSObjectReference>("getCaltetoInterop");
    }

    /// <summary>
    /// Checking IsValueCreated keeps disposal from starting an import that was never used.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        // dispose of the page module if it was initialized
        if (functionsTask.IsValueCreated)
        {
            var functions = await functionsTask.Value;
            await functions.DisposeAsync();
        }
        if (interopTask.IsValueCreated)
        {
            var interop = await interopTask.Value;
            await interop.DisposeAsync();
        }
    }

    /// <summary>
    /// Asks JS for the element's desired width; if that call throws, it falls back to MudBlazor's
    /// bounding-rectangle width, and it returns 100 when the module object is null. The module is
    /// awaited outside the try, so a failed import reaches the caller instead of the fallback.
    /// </summary>
    public async Task<double> MeasureWidth(ElementReference e)
    {
        var funcs = await functionsTask.Value;
        try
        {
            if (funcs is not null)
            {
                return await funcs.InvokeAsync<double>("desiredElementWidth", e);
            }
        }
        catch (Exception ee)
        {
            var s = e.MudGetBoundingClientRectAsync();
            return (await s).Width;
        }
        return 100;
    }

    public async Task SetFillPanelHeight(ElementReference e)
    {
        var funcs = await functionsTask.Value;
        try
        {
            if (funcs is not null)
            {
                await funcs.InvokeVoidAsync("setFillPanelHeight", e);
            }
        }
        catch (Exception ee)
        {
        }

    }
    public async Task MakeBold(ElementReference e)
    {
        var funcs = await functionsTask.Value;
        try
        {
            if (funcs is not null)
            {
                await funcs.InvokeVoidAsync("makeBold", e);
            }
        }
        catch (Exception ee)
        {
        }
    }
    public async Task<String> InnerHTML(ElementReference? e)
    {
        // this presumes that e is a visible element and not
        // blank
        if (e is null)
            return "";
        var funcs = await functionsTask.Value;
        try
        {
            if (funcs is not null)
            {
                string html = await funcs.InvokeAsync<string>("innerHTML", e);
                return html;
            }
        }
        catch (Exception ee)
        {
        }
        return "";
    }

    /// <summary>
    /// Behaves like FocusWithin with no ids: a null element or any JS error yields false, with the
    /// message written to the console.
    /// </summary>
    public async Task<bool> FocusedWithin(ElementReference? e)
    {

        try
        {
            if (e is null)
                return false;
            var funcs = await functionsTask.Value;
            if (funcs is not null)
            {
                return await funcs.InvokeAsync<bool>("focusWithin", e);
            }
        }
        catch (Exception ee)
        {
            Console.WriteLine(ee.Message);
        }
        return false;
    }

    /// <summary>
    /// Picks the JS check by which ids are given: both ids use focusWithinById2, id alone uses
    /// focusWithinById, otherwise the element itself is checked, so id2 without id is ignored. For
    /// example, id "a" with id2 null checks only "a". A null element returns false even when ids
    /// are given.
    /// </summary>
    public async Task<bool> FocusWithin(ElementReference? e, string? id = null, string? id2 = null)
    {
        try
        {
            if (e is null)
                return false;

            var funcs = await functionsTask.Value;


            if (funcs is not null)
            {
                if (id is not null && id2 is not null)
                    return await funcs.InvokeAsync<bool>("focusWithinById2", id, id2);

                if (id is not null)
                    return await funcs.InvokeAsync<bool>("focusWithinById", id);
                return await funcs.InvokeAsync<bool>("focusWithin", e);
            }
        }
        catch (Exception ee)
        {
            Console.WriteLine(ee.Message);
        }
        return false;
    }

    /// <summary>
    /// Unlike the helpers above, this one and the three after it let JS errors reach the caller.
    /// </summary>
    public async Task Select(ElementReference e)
    {
        var funcs = await functionsTask.Value;
        if (funcs is not null)
        {
            await funcs.InvokeVoidAsync("select", e);
        }
    }
    public async Task FocusChild(ElementReference e)
    {
        var funcs = await functionsTask.Value;
        if (funcs is not null)
        {
            await funcs.InvokeVoidAsync("focusChild", e);
        }
    }
    public async Task FocusChildInput(ElementReference e)
    {
        var funcs = await functionsTask.Value;
        if (funcs is not null)
        {
            await funcs.InvokeVoidAsync("focusChildInput", e);
        }
    }

    public async Task Blur(ElementReference elementReference)
    {
        var funcs = await functionsTask.Value;
        if (funcs is not null)
        {
            await funcs.InvokeVoidAsync("blur", elementReference);
        }
    }

    /// <summary>
    /// Uses the interop module, not the functions module, and hands JS a reference to obj so the
    /// script can call its JSInvokable methods; errors are logged in full rather than thrown.
    /// </summary>
    public async Task StartWatcher(IJSKeyboardWatcher obj)
    {
        var funcs = await interopTask.Value;
        try
        {
            if (funcs is not null)
            {
                await funcs.InvokeVoidAsync("watchWindowKeyboard", DotNetObjectReference.Create(obj));
            }
        }
        catch (Exception ee)
        {
            Console.WriteLine(ee.ToString());
        }
    }

    public async Task StartDropdownWatcher(IJSClickWatcher obj)
    {
    }
}
