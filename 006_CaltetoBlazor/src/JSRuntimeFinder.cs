/*
 * Gets the IJSRuntime behind an ElementReference by reading its WebElementReferenceContext's
 * JSRuntime getter; any other context yields null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Runtime.CompilerServices;

namespace Calteto.Blazor;


public static class JSRuntimeFinder
{
    // UnsafeAccessor: .NET 8+でリフレクションなしでプロパティにアクセス
    [UnsafeAccessor(UnsafeAccessorKind.Method, Name = "get_JSRuntime")]
    public static extern IJSRuntime GetJSRuntime(WebElementReferenceContext context);

    public static IJSRuntime GetJSRuntime(this ElementReference elementReference) =>
        elementReference.Context is WebElementReferenceContext wrc ? GetJSRuntime(wrc) : null;
}
