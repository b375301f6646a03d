using System;
using Calteto.Repository;
using Calteto.Tools;
using DorriRio;
using DorriRio.Bids;

namespace DorriRio.Blazor;

/// <summary>
/// Opens the main workspace bid page directly until the optional hybrid views are enabled.
/// </summary>
public static class BidHybridTab
{
    /// <summary>
    /// Opens the main workspace bid page directly until optional hybrid pages are enabled.
    /// </summary>
    /// <param name="vm">The existing bid page.</param>
    /// <param name="instanceKey">Stable instance identity.</param>
    /// <param name="caller">Messenger.</param>
    /// <param name="loc">Locator.</param>
    /// <exception cref="ArgumentNullException">A required service is missing.</exception>
    /// <exception cref="InvalidOperationException">The host could not be resolved.</exception>
    public static void Open(BidsViewModel vm, string instanceKey, TMessenger caller, ILocator loc)
    {
        ArgumentNullException.ThrowIfNull(vm);
        ArgumentException.ThrowIfNullOrWhiteSpace(instanceKey);
        ArgumentNullException.ThrowIfNull(caller);
        ArgumentNullException.ThrowIfNull(loc);

        // OptionalPagesEnabled is always false here, so this branch always runs and the bid view
        // model opens as its own tab; the hybrid host path below is never reached.
        if (!BlazorHybridFeatures.OptionalPagesEnabled)
        {
            caller.Send(new OpenTabMessage(vm));
            return;
        }
        // The host is keyed by "hybrid-bid:" plus the instance key, so the same bid instance maps
        // to the same named host on every call.
        HybridFeatureHostViewModel host = loc.GetInstance<HybridFeatureHostViewModel>("hybrid-bid:" + instanceKey)
            ?? throw new InvalidOperationException("Could not resolve the hybrid bid host.");
        // The false flag is passed where the task opener passes true; the route "bids/detail" must
        // match a page the Blazor side serves.
        host.Configure("bids/detail", vm, false);
        caller.Send(new OpenTabMessage(host));
    }

    /// <summary>
    /// Opens a new hybrid bid tab directly until optional hybrid pages are enabled.
    /// </summary>
    /// <param name="vm">The bid shown by the page.</param>
    /// <param name="caller">Messenger.</param>
    /// <param name="loc">Locator.</param>
    /// <exception cref="ArgumentNullException">A required service is missing.</exception>
    /// <exception cref="InvalidOperationException">The host could not be resolved.</exception>
    public static void OpenNew(BidsViewModel vm, TMessenger caller, ILocator loc)
    {
        ArgumentNullException.ThrowIfNull(vm);
        ArgumentNullException.ThrowIfNull(caller);
        ArgumentNullException.ThrowIfNull(loc);

        if (!BlazorHybridFeatures.OptionalPagesEnabled)
        {
            caller.Send(new OpenTabMessage(vm));
            return;
        }
        // Unlike Open, the host is resolved without a key, so each call asks the container for a
        // fresh, unnamed host.
        HybridFeatureHostViewModel host = loc.Current.Resolve<HybridFeatureHostViewModel>()
            ?? throw new InvalidOperationException("Could not resolve the hybrid bid host.");
        host.Configure("bids/detail", vm, false);
        caller.Send(new OpenTabMessage(host));
    }
}
