/*
 * Code-behind for a bid list control that passes user actions to the JobInfoViewModel found in
 * DataContext. Loading the control and clicking reload both ask the model to load the job's bids.
 * Double-clicks, a menu item and edit requests open a bid, or open its folder when Alt is held.
 * Handlers do nothing when DataContext is not that view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cards.Documents;
using Calteto.UI.Tools;

namespace DorriRio.Jobs {
    /// <summary>
    /// Interaction logic for JobBidsView.xaml
    /// </summary>
    public partial class JobBidsView : UserControl {

        public JobBidsView() {
            this.InitializeComponent();
        }

        public void ItemEditEnded(object sender, EventArgs args) {
            _ = DataContext as JobInfoViewModel;
        }

        void BidList_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            var model = DataContext as JobInfoViewModel;
            if (model != null) {
                // The modifiers must equal Alt exactly, so Alt together with Shift opens the bid
                // instead of the folder.
                if (Keyboard.Modifiers == ModifierKeys.Alt) {
                    model.OpenBidFolder();
                }
                else {
                    model.OpenBid();
                }
            }
        }
        void BidsViewLoaded(object sender, RoutedEventArgs e) {
            ReloadBids();
        }
        void ReloadBids() {
            var model = DataContext as JobInfoViewModel;
            if (model != null) {
                model.LoadJobBids();
            }
        }
        void ReloadBids_Click(object sender, RoutedEventArgs e) {
            ReloadBids();
        }

        private void OpenBidMenu_Click(object sender, RoutedEventArgs e) {
            OpenBid(extraList.SelectedItem);
        }
        private void extraList_ItemDoubleClick(object sender, RowDoubleClickEventArgs e) {
            OpenBid(e.Item);
        }
        private void extraList_RequestEditItem(object obj) {
            OpenBid(obj);
        }
        private void OpenBid(object item) {
            var model = base.DataContext as JobInfoViewModel;
            if (model == null) return;
            // Uses the model's SelectedBid when the item is null or not an IBid, for example a
            // menu click with no row selected.
            IBid bid = (item as IBid) ?? model.SelectedBid;
            if (bid == null) return;

            // The Alt check runs after a bid is found, so when there is no bid not even the folder
            // opens.
            if (Keyboard.Modifiers == ModifierKeys.Alt) {
                model.OpenBidFolder();
                return;
            }

            model.OpenBid(bid);
        }
    }
}
