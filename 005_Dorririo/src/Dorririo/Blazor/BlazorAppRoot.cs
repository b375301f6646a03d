using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components.WebView.Wpf;

namespace DorriRio.Blazor;

/// <summary>
/// Provides the shared main-page Blazor root registration.
/// </summary>
internal static class BlazorAppRoot
{
    /// <summary>
    /// Uses the same Blazor host selector as the main workspace page.
    /// </summary>
    public const string Selector = "#app";

    /// <summary>
    /// Registers the shared main-page root unless an equivalent root exists.
    /// </summary>
    /// <param name="roots">The WebView2 root collection.</param>
    /// <param name="componentType">Component displayed by the root.</param>
    /// <param name="parameters">Component parameters; null means none.</param>
    public static void Ensure(
        RootComponentsCollection roots,
        Type componentType,
        IReadOnlyDictionary<string, object>? parameters = null)
    {
        ArgumentNullException.ThrowIfNull(roots);
        ArgumentNullException.ThrowIfNull(componentType);

        // The candidate carries a copy of the parameters, so later changes to the caller's
        // dictionary never reach the registered root.
        RootComponent candidate = new()
        {
            Selector = Selector,
            ComponentType = componentType,
            Parameters = Copy(parameters),
        };
        // Roots are matched on the shared "#app" selector with ordinal comparison; a root with the
        // same component type and equal parameters counts as already present, so repeat calls do
        // not register a duplicate.
        SingleSelectorRoot.Ensure(
            roots,
            candidate,
            component => string.Equals(component.Selector, Selector, StringComparison.Ordinal),
            component => component.ComponentType == componentType
                && SingleSelectorRoot.SameParameters(component.Parameters, parameters));
    }

    /// <summary>
    /// Copies parameters into the dictionary required by WebView2's root descriptor.
    /// </summary>
    /// <param name="parameters">Main-page parameter values.</param>
    /// <returns>A mutable copy, or null when no parameters are supplied.</returns>
    private static Dictionary<string, object>? Copy(
        IReadOnlyDictionary<string, object>? parameters = null)
    {
        // Both null and an empty dictionary become null, so a root built with no parameters and
        // one built with an empty set are treated alike.
        return parameters is { Count: > 0 }
            ? new Dictionary<string, object>(parameters)
            : null;
    }
}
