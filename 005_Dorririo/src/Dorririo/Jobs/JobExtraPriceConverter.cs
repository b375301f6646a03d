using System;
using Cards.Documents;
using Cards.Services;

namespace DorriRio.Jobs
{
	public class JobExtraPriceConverter : System.Windows.Data.IValueConverter
	{
		IMTypeMSizeCache sizeCache;
		public JobExtraPriceConverter(IMTypeMSizeCache cache)
		{
			sizeCache = cache;
		}
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if(value is ObservableDocumentCollection<jobExtraPrice> l)
			{
				// Each extra price is wrapped in a view model that shares the constructor's size
				// cache.
				return l.Transform((ep) => new JobExtraPriceViewModel(ep, sizeCache));
			}
			// Any other value, including null, throws.
			throw new Exception("value is not a jobextraprice");
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
