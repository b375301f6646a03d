using Autofac;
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

		public static LocalSettings LocalSettings(this Autofac.IComponentContext c)
		{
			return c.Resolve<LocalSettings>();
		}

		public static CustomerEditorViewModel CustomersVM(this Autofac.IComponentContext c)
		{
			return c.Resolve<CustomerEditorViewModel>();
		}

		public static VenderEditorViewModel VendorsVM(this Autofac.IComponentContext c)
		{
			return c.Resolve<VenderEditorViewModel>();
		}

		public static ClipboardService Clipboard(this Autofac.IComponentContext c)
		{
			return c.Resolve<ClipboardService>();
		}

		public static async Task<Cards.Documents.Company?> GetCompany(this Autofac.IComponentContext c)
		{
			return await c.ActiveData().CurrentCompany();
		}

		public static string? GetCompanyId(this Autofac.IComponentContext c)
		{
			return c.ActiveData().CompanyId;
		}

		public static ActiveData ActiveData(this Autofac.IComponentContext c)
		{
			return c.Resolve<ActiveData>();
		}

		public static Version CurrentVersion(this Autofac.IComponentContext c)
		{
			// Read once into a static field shared by every container; a null result is fetched
			// again on the next call.
			return _version ?? (_version = SetVersion());
		}

		private static Version? SetVersion()
		{
			return ThisAppInfo.GetPackageVersion();
		}

		/// <summary>
		/// The window is kept on ThisAppInfo, not in the container, so every container reads back
		/// the same window.
		/// </summary>
		public static void SetMainWindow(this Autofac.IComponentContext c,Window main)
		{
			ThisAppInfo.MainWindow = main;
		}
		public static Window GetMainWindow(this Autofac.IComponentContext c)
		{
			return ThisAppInfo.MainWindow;
		}
	}
}
