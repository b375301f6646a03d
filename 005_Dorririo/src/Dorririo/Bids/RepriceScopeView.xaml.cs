/*
 * Scope reprice panel bound to a BidsViewModel. It reloads the reprice rows when shown or when
 * reload is clicked. It sends the selected repricePart rows to RePriceScope, or null when nothing
 * is selected. Double-clicking a partLink row selects that part's parent in the view model and
 * switches every open BidsView to its takeoff tab.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Cards.Documents;
using Calteto.Data;
using Calteto.Repository;
using Calteto.UI.Tools;
using Calteto.UI.Tools.BaseControls;

namespace DorriRio.Bids;

public partial class RepriceScopeView : LocatorUserControl
{
    public RepriceScopeView()
    {
        InitializeComponent();
    }




    private void RepriceScope_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is BidsViewModel vm)
        {
            if (repriceGrid.Selection.Any)
            {
                var items = repriceGrid.Selection.GetSelectedItems().OfType<repricePart>();
                vm.RePriceScope(items);
            }
            else
            {
                vm.RePriceScope(null);
            }
        }
    }

    private void ClearSelectionClick_Click(object sender, RoutedEventArgs e)
    {
        // Resets both the multi-selection and the single selected item, since clearing only one
        // would leave the other in place.
        repriceGrid.Selection.Clear();
        repriceGrid.SelectedItem = null;
    }

    /// <summary>
    /// Items other than partLink, or a DataContext that is not a BidsViewModel, do nothing.
    /// </summary>
    private void EditView_RequestEditItem(object obj)
    {
        BidsViewModel vm = null;
        if (obj is partLink pl)
        {
            if (DataContext is BidsViewModel bm)
            {
                vm = bm;
                vm.GetViews<BidsView>().Apply(v =>
                {
                    vm.CurrentItem = SOV_EX.ParentVM(pl.Part, Locator);
                    v.takeoffView.takeOffTabs.SelectedItem = v.takeoffView.takeOffTab;
                });
            }
        }
    }

    private void EditView_ItemDoubleClick(object sender, RowDoubleClickEventArgs ad)
    {
        EditView_RequestEditItem(ad.Item);
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is BidsViewModel vm)
        {
            vm.UpdateScopeRepriceItems();
        }
    }

    private void reload_click(object sender, RoutedEventArgs e)
    {
        if (DataContext is BidsViewModel vm)
        {
            vm.UpdateScopeRepriceItems();
        }
    }
}
