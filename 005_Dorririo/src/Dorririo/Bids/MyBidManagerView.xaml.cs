/*
 * Code-behind for a bid list view that passes user actions to the MyBidManagerViewModel in its
 * DataContext. Edit-end events refresh totals, double-clicks open a bid or its folder, and edit
 * requests open the bid passed in. Each handler does nothing when the DataContext is of another
 * type.
 */
using Cards.Documents;
using DorriRio.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Calteto.UI.Tools;

namespace DorriRio.Bids
{
    public partial class MyBidManagerView : Calteto.UI.Tools.BaseControls.BaseUserControl
    {
        public MyBidManagerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Public so it can be wired to item edit-end events, keeping the totals in step after each
        /// edit.
        /// </summary>
        public void ItemEditEnded(object sender, EventArgs args)
        {
            if (DataContext is MyBidManagerViewModel vm)
                vm.RefreshTotals();
        }

        private void BidList_ItemDoubleClick(object sender, ItemDoubleClickEventArgs ad)
        {
            if (DataContext is not MyBidManagerViewModel vm) return;

            if (ad.Item is bid b)
            {
                // The equality test means only Control on its own opens the folder; Ctrl+Shift,
                // for example, falls through to OpenBid.
                if (Keyboard.Modifiers == ModifierKeys.Control)
                    vm.OpenFolder(b);
                else
                    vm.OpenBid(b);
            }
            else
            {
                if (Keyboard.Modifiers == ModifierKeys.Control)
                    vm.OpenFolder();
                else
                    vm.OpenBid();
            }
        }

        private void Bid_ItemDoubleClick(object sender, RowDoubleClickEventArgs ad)
        {
            if (DataContext is not MyBidManagerViewModel vm) return;

            if (ad.Item is bid b)
            {
                if (Keyboard.Modifiers == ModifierKeys.Control)
                    vm.OpenFolder(b);
                else
                    vm.OpenBid(b);
            }
            else
            {
                if (Keyboard.Modifiers == ModifierKeys.Control)
                    vm.OpenFolder();
                else
                    vm.OpenBid();
            }
        }

        private void EditView_RequestEditItem(object obj)
        {
            if (DataContext is MyBidManagerViewModel vm)
            {
                // Objects that are not IBid are ignored.
                if (obj is IBid b) vm.OpenBid(b);
            }
        }
    }
}
