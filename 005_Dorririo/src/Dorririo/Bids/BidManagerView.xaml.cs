using DorriRio.Controls;
using Calteto.UI.Tools;
using Calteto.UI.Tools.BaseControls;
using Cards.Documents;
using Cards.Services;
using Dorririo.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Calteto.Tools;

using Keyboard = System.Windows.Input.Keyboard;
using MessageBox = Calteto.UI.Tools.Dialogs.MessageBox;

namespace DorriRio.Bids
{
    public partial class BidManagerView : BaseUserControl
    {
        public BidManagerView() { InitializeComponent(); }

        /// <summary>
        /// Recalculates the view model's totals after an item edit; does nothing unless the
        /// DataContext is a BidManagerViewModel.
        /// </summary>
        public void ItemEditEnded(Object sender, EventArgs args)
        {
            if (DataContext is BidManagerViewModel vm)
            {
                vm.RefreshTotals();
            }
        }

        private void BidList_ItemDoubleClick(Object sender, ItemDoubleClickEventArgs ad)
        {
            if (DataContext is BidManagerViewModel vm)
            {
                if (ad.Item is bid b)
                {
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        vm.OpenFolder(b);
                        return;
                    }
                    vm.OpenBid(b);
                    return;
                }

                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    vm.OpenFolder();
                    return;
                }

                vm.OpenBid();
            }
        }

        /// <summary>
        /// Wired to the grid's row double-click. Ctrl must be the only modifier held to open the
        /// folder; Ctrl with Shift or Alt opens the bid instead.
        /// </summary>
        private void Bid_ItemDoubleClick(object sender, RowDoubleClickEventArgs ad)
        {
            if (DataContext is BidManagerViewModel vm)
            {
                // When the row item is not a bid, the parameterless overloads are called instead.
                if (ad.Item is bid b)
                {
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        vm.OpenFolder(b);
                        return;
                    }
                    vm.OpenBid(b);
                    return;
                }

                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    vm.OpenFolder();
                    return;
                }

                vm.OpenBid();
            }
        }

        /// <summary>
        /// Accepts any IBid, not only the concrete bid type; any other item is ignored.
        /// </summary>
        private void EditView_RequestEditItem(object obj)
        {
            if (DataContext is BidManagerViewModel vm)
            {
                if (obj is IBid b)
                {
                    vm.OpenBid(b);
                }
            }
        }
    }
}
