/*
 * Two WPF template selectors with the same logic map a bid, bidPrice, bidGroup or bidPart item to
 * the template property of the same kind, which is set from XAML. Any other item, including null,
 * gets a blank DataTemplate held by the selector. The cases are tested top to bottom, so an object
 * that matches more than one type gets the template of the first case it matches.
 */
using System.Windows;
using System.Windows.Controls;
using Cards.Documents;

namespace DorriRio.Jobs
{
	#region BidItemSelectedContentSelector

	public class BidItemSelectedContentSelector : DataTemplateSelector
	{
		/// <summary>
		/// Created once per selector instance and handed out for every unmatched item, so the
		/// selector returns a template object rather than null for those items.
		/// </summary>
		DataTemplate _empty = new DataTemplate();

		public BidItemSelectedContentSelector()
		{
		}

		#region SelectTemplate

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			// Each guard compares the matched value with the item it came from by reference, which
			// is why the CS0252 warning is switched off around it.
			switch (item)
			{
#pragma warning disable CS0252 // Possible unintended reference comparison; left hand side needs cast
				case bid bid when bid == item:
#pragma warning restore CS0252
					return BidTemplate;
#pragma warning disable CS0252 // Possible unintended reference comparison; left hand side needs cast
				case bidPrice price when price == item:
#pragma warning restore CS0252
					return BidPriceTemplate;
#pragma warning disable CS0252 // Possible unintended reference comparison; left hand side needs cast
				case bidGroup group when group == item:
#pragma warning restore CS0252
					return BidGroupTemplate;
#pragma warning disable CS0252 // Possible unintended reference comparison; left hand side needs cast
				case bidPart part when part == item:
#pragma warning restore CS0252
					return BidPartTemplate;
				// Also reached when item is null, because a type pattern never matches null.
				default: return _empty;
			}
		}

		/// <summary>
		/// Each of these stays null until XAML assigns it, and the matching case then returns null.
		/// </summary>
		public DataTemplate BidTemplate { get; set; }
		public DataTemplate BidPriceTemplate { get; set; }
		public DataTemplate BidGroupTemplate { get; set; }
		public DataTemplate BidPartTemplate { get; set; }

		#endregion

	}

	#endregion

	#region BidTakeoffSelector

	public class BidTakeoffSelector : DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			// Same order and outcomes as BidItemSelectedContentSelector: bid, then bidPrice,
			// bidGroup and bidPart, then the blank template.
			switch (item)
			{
#pragma warning disable CS0252 // Possible unintended reference comparison; left hand side needs cast
				case bid bid when bid == item:
#pragma warning restore CS0252
					return BidTemplate;
#pragma warning disable CS0252 // Possible unintended reference comparison; left hand side needs cast
				case bidPrice price when price == item:
#pragma warning restore CS0252
					return BidPriceTemplate;
#pragma warning disable CS0252 // Possible unintended reference comparison; left hand side needs cast
				case bidGroup group when group == item:
#pragma warning restore CS0252
					return BidGroupTemplate;
#pragma warning disable CS0252 // Possible unintended reference comparison; left hand side needs cast
				case bidPart part when part == item:
#pragma warning restore CS0252
					return BidPartTemplate;
				default: return _empty;
			}
		}

		public DataTemplate BidTemplate { get; set; }
		public DataTemplate BidPriceTemplate { get; set; }
		public DataTemplate BidGroupTemplate { get; set; }
		public DataTemplate BidPartTemplate { get; set; }

		DataTemplate _empty = new DataTemplate();
	}

	#endregion
}
