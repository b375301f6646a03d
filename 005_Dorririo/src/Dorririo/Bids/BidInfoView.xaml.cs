/*
 * Forwards the editor events of a bid information view to the BidsViewModel in its data context
 * and opens a job links dialog. Every handler does nothing when the data context is not a
 * BidsViewModel.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DorriRio.Bids
{
    /// <summary>
    /// Interaction logic for BidInfoView.xaml
    /// </summary>
    public partial class BidInfoView : UserControl
    {
        public BidInfoView()
        {
            InitializeComponent();
        }

        private void RoundPriceEdited(object sender, EventArgs e)
        {
            if (DataContext is BidsViewModel model)
            {
                model.RoundPriceChanged();
            }
        }

        private void EditControl_EditEnded(object sender, EventArgs e)
        {
            if (DataContext is BidsViewModel model)
            {
                model.UpdateJobId();
            }
        }

        private void MainBid_EditEnded(object sender, EventArgs e)
        {
            if (DataContext is BidsViewModel model)
            {
                model.UpdateMainBidId();
            }
        }

        private void ManageJobLinks_Click(object sender, RoutedEventArgs e)
        {
            // With no current bid there is nothing to link, so no dialog opens.
            if (DataContext is not BidsViewModel model || model.CurrentBid is null)
            {
                return;
            }

            // Owner ties the modal dialog to this view's window, and ShowDialog blocks until the
            // dialog closes; its result is discarded.
            BidJobLinksWindow window = new(model.CurrentBid, model.SearchJobPricesAsync, model.Locator)
            {
                Owner = Window.GetWindow(this),
            };

            _ = window.ShowDialog();
        }
    }
}
