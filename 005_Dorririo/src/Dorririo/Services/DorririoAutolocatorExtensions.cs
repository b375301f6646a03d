/*
 * Extension methods on IServiceProvider that resolve the app's settings, editor view models,
 * clipboard and tax service, read the active company, and expose application-wide state kept
 * outside the provider. The package version is cached in a static field and the main window is
 * stored on ThisAppInfo, so both are shared by every provider passed in.
 */
using Calteto.Repository;
using Cards.Documents;
using Cards.Services;
using Microsoft.Extensions.Configuration;
using Dorririo;
using DorriRio.Jobs;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace DorriRio.Services
{
	public static class DorririoAutoLocatorExtensions
	{
		private static Version _version;

		public static LocalSettings LocalSettings(this IServiceProvider c)
		{
			return c.Resolve<LocalSettings>();
		}

		public static CustomerEditorViewModel CustomersVM(this IServiceProvider c)
		{
			return c.Resolve<CustomerEditorViewModel>();
		}

		public static VenderEditorViewModel VendorsVM(this IServiceProvider c)
		{
			return c.Resolve<VenderEditorViewModel>();
		}

		public static DocumentClipboard Clipboard(this IServiceProvider c)
		{
			return c.Resolve<DocumentClipboard>();
		}

		public static async Task<Cards.Documents.Company?> GetCompany(this IServiceProvider c)
		{
			// Waits on the active data's current company, passing the provider on to that lookup.
			return await c.ActiveData().CurrentCompany(c);
		}

		/// <summary>
		/// The online tax rate of an address, or null when none is returned; an address the service
		/// can't look up is told to the user as not eligible ("The {what} address ...").
		/// </summary>
		public static async Task<decimal?> LookUpTaxRate(this IServiceProvider c, address? where, string what)
		{
			var taxes = c.Resolve<IOnlineTaxRateService>();
			if (where is null || !taxes.CanLookup(where))
			{
				DorriRio.Shell.DialogService.Alert($"The {what} address is not eligible for automatic tax rate lookup.", null);
				return null;
			}
			return (await taxes.TaxRates(where))?.Rate;
		}

		public static string? GetCompanyId(this IServiceProvider c)
		{
			return c.ActiveData().CompanyId;
		}

		public static Version CurrentVersion(this IServiceProvider c)
		{
			// Computed on the first call and reused after that; if the package version comes back
			// null, it is looked up again on the next call.
			return _version ?? (_version = SetVersion());
		}

		private static Version? SetVersion()
		{
			return ThisAppInfo.GetPackageVersion();
		}

		public static void SetMainWindow(this IServiceProvider c,Window main)
		{
			ThisAppInfo.MainWindow = main;
		}
		public static Window GetMainWindow(this IServiceProvider c)
		{
			return ThisAppInfo.MainWindow;
		}
	}
}
