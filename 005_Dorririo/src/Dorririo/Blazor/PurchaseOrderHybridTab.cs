/*
 * Opens a purchase order in a hybrid tab. It resolves a host from the locator's current container,
 * configures it with "pos" and the view model, and sends an OpenTabMessage through the caller.
 */
using System;
using Cards.Material;
using Cards.Micro;
using Microsoft.Extensions.DependencyInjection;
using Calteto.Repository;
using Calteto.Tools;
using Dorririo.UI.Shell;

namespace DorriRio.Blazor;

public static class PurchaseOrderHybridTab
{
	public static void Open(PoViewModel vm, TMessenger caller, ILocator loc)
	{
		ArgumentNullException.ThrowIfNull(vm);
		ArgumentNullException.ThrowIfNull(caller);
		ArgumentNullException.ThrowIfNull(loc);

		var host = loc.Current.Resolve<HybridFeatureHostViewModel>()
			?? throw new InvalidOperationException("Could not resolve the hybrid purchase-order host.");

		host.Configure("pos", (IClose)vm, disposeClassic: true);
		caller.Send(new OpenTabMessage(host));
	}
}
