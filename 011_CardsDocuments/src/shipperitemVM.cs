/*
 * Adds heat number and display description to the order item view model for shipper items.
 * Dependency injection builds instances through the constructor that takes only a locator.
 */
using Calteto.Repository;

using System.Text.Json.Serialization;

using Microsoft.Extensions.DependencyInjection;

namespace Cards.Documents
{
	public class shipperitemVM : orderitemVM<shipperitem>, IShipperItemVM
	{
		public shipperitemVM(shipperitem doc, ILocator loc) : base(doc, loc)
		{
		}

		/// <summary>
		/// Marks this constructor as the one ActivatorUtilities should use when creating instances.
		/// </summary>
		[ActivatorUtilitiesConstructor]
		public shipperitemVM(ILocator loc) : base(loc)
		{
		}
        public string heatnumber
        {
            get { return doc.heatnumber; }
            set { doc.heatnumber = value; }
        }

		public string DisplayDescription
		{
			get => doc.DisplayDescription;
		}
    }

    
}
