/*
 * Code-behind for the job extras view, sending edits from its child controls back to the
 * JobInfoViewModel. Price-row edits start an async recalculation of the owning extra. BidNo edits
 * reload that extra's bid prices and estimator, and then the whole job is recalculated. Status and
 * PercentComplete edits flag the extra, then recompute its price and percent complete before the
 * job is recalculated. A menu button toggles hiding no-cost extras and swaps the menu's style to
 * match.
 */
using DorriRio.Controls;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Cards.Documents;
using Calteto.Documents;
using Calteto.UI.Tools;
using Calteto.Repository;

namespace DorriRio.Jobs
{
	/// <summary>
	/// Interaction logic for JobExtrasView.xaml
	/// </summary>
	public partial class JobExtrasView : UserControl
	{
		public JobExtrasView()
		{
			InitializeComponent();
			// The handler is registered for the routed EditCommitedEvent, so price edits raised in
			// nested child views reach this control without wiring each element.
			AddHandler(ReadView.EditCommitedEvent, new EditComittedEventHandler(OnJobExtraPriceEditCommitted));
			Loaded += OnLoaded;
		}

		private void OnJobExtraPriceEditCommitted(object sender, EditCommittedEventArgs args)
		{
			if (DataContext is not JobInfoViewModel vm)
				return;

			if (args.Item is not jobExtraPrice price)
				return;

			// Only PriceType, RoundPrice and price edits lead to a recalculation; edits to any
			// other property return here.
			switch (args.Property)
			{
				case nameof(jobExtraPrice.PriceType):
				case nameof(jobExtraPrice.RoundPrice):
				case nameof(jobExtraPrice.price):
					break;
				default:
					return;
			}

			// The price row must belong to an IJobExtra; rows with any other parent document are
			// ignored.
			if (price.GetParentDoc() is not IJobExtra jobExtra)
				return;

			// The task is discarded so the UI handler returns at once; failures are caught inside
			// RecalcJobExtraPriceAsync.
			_ = RecalcJobExtraPriceAsync(vm, jobExtra, price);
		}

		private static async Task RecalcJobExtraPriceAsync(JobInfoViewModel vm, IJobExtra extra, jobExtraPrice price)
		{
			try
			{
				await vm.RecalcJobExtraAsync(extra, price).ConfigureAwait(true);
			}
			catch (Exception ex)
			{
				// ConfigureAwait(true) resumes on the captured UI context, and any exception is
				// reported through the locator's SendError instead of being lost on the discarded
				// task.
				await vm.Locator.SendError(ex).ConfigureAwait(true);
			}
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
            if (Resources["ExtrasView"] is not ViewContext ctx)
            	return;
		}

		private void Hide_Click(object sender, RoutedEventArgs e)
		{
			if (DataContext is not JobInfoViewModel vm)
				return;
			vm.ToggleNoCostExtras();
			// The style follows the state after toggling: if extras are now shown, HideStyle is
			// applied; if they are hidden, ShowStyle is applied.
			if (!vm.HideNoCostExtras)
				HideMenu.Style = Resources["HideStyle"] as Style;
			else
				HideMenu.Style = Resources["ShowStyle"] as Style;
		}

		private void ExtrasEditCommited(object sender, EditCommittedEventArgs args)
		{
			if (args.Property == "BidNo" && args.Item is IJobExtra jobEx)
			{
				JobInfoViewModel vm = DataContext as JobInfoViewModel;
				if (vm is not null)
				{
					vm.LoadBidPrices(jobEx);
					vm.UpdateEstimator(jobEx);
				}
			}
			// The job is recalculated after every committed edit here, not only after BidNo edits.
			RecalcJob();
		}

        private void RecalcJobExtra(IJobExtra jex, jobExtraPrice bp)
        {
            if (DataContext is not JobInfoViewModel vm)
                return;
            vm.RecalcJobExtra(jex, bp);
        }

        /// <summary>
        /// Expects the DataContext to implement IHaveLocator; the as cast gives null otherwise.
        /// </summary>
        private Calteto.Repository.ILocator Locator => (DataContext as IHaveLocator).Locator;

        private void RecalcJob()
        {
            if (DataContext is not JobInfoViewModel vm)
                return;
            vm.RecalcJob();
        }
        private void ExtraChildrenExpanded(object obj)
		{
			if (DataContext is not JobInfoViewModel vm)
				return;
			if (obj is not IJobExtra jobEx)
				return;
			vm.LoadBidPrices(jobEx);
		}

		private void BidExtraEditCommited(object sender, EditCommittedEventArgs args)
		{
			// These flags are set before the sender check, so they change even when the sender is
			// not an EditView.
			if (args.Item is IJobExtra jex && args.Property == "Status")
				jex.NewStatus = true;
			if (args.Item is IJobExtra jexp && args.Property == "PercentComplete")
				jexp.NewPercentageComplete = true;

			if (sender is not EditView editView)
				return;
			
			if (editView.DataContext is not IJobExtra item)
				return;

			// The order is the extra's price, then its percent complete using the locator, then
			// the job total.
			jobEX.RecalcPrice(item);
			jobEX.RecalcPercentComplete(item, Locator);
			RecalcJob();
		}
		
		private void EditView_RequestEditItem(object obj)
		{
			if (obj is not IJobExtra jobEx)
				return;
			JobInfoViewModel vm = DataContext as JobInfoViewModel;
			if (vm is null)
				return;
			vm.OpenBid(jobEx);
		}
	}
}
