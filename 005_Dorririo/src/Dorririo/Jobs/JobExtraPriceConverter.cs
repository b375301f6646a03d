/*
 * WPF binding converter that turns a collection of job extra prices into view models. Each view
 * model is built with the locator and with a price calculator that reads the size cache given at
 * construction.
 */
using System;
using Cards.Documents;
using Cards.Services;
using Calteto.Repository;

namespace DorriRio.Jobs
{
	public class JobExtraPriceConverter : System.Windows.Data.IValueConverter
	{
		IMTypeMSizeCache sizeCache;
		ILocator locator;
		public JobExtraPriceConverter(IMTypeMSizeCache cache, ILocator loc)
		{
			sizeCache = cache;
			locator = loc;
		}
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if(value is ObservableDocumentCollection<jobExtraPrice> l)
			{
				// Each extra price is wrapped in a view model that shares the constructor's size
				// cache and locator.
				return l.Transform((ep) => new JobExtraPriceViewModel(ep, locator, new SOVCalculator(ep.FirstRepository(locator), sizeCache)));
			}
			// Any other value, null included, throws instead of returning null, so the binding
			// must supply this collection type.
			throw new Exception("value is not a jobextraprice");
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
