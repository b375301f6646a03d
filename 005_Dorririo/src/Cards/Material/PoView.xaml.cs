/*
 * Code-behind that forwards view events to the PoViewModel held in DataContext, and each handler
 * does nothing when DataContext is any other type. Editing the taxes recalculates the tax rate and
 * then the totals. Editing the rate, or any event wired to Recalculate, only recalculates. A
 * committed item edit recalculates just that item. Buttons delete items or copy the selected ones,
 * and a committed issue date updates the dates.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Cards.Documents;
using Calteto.UI.Tools;

namespace Cards.Material;
public partial class PoView
{
    public PoView()
    {
        InitializeComponent();
    }

    private void taxes_OnEditEnded(object sender, EventArgs e)
    {
        if (DataContext is PoViewModel model)
        {
            // CalcTaxRate must run before Recalc, so Recalc works with whatever CalcTaxRate has
            // just changed.
            model.CalcTaxRate();
            model.Recalc();
        }
    }

    private void Taxrate_OnEditEnded(object sender, EventArgs e)
    {
        if (DataContext is PoViewModel model)
        {
            model.Recalc();
        }
    }

    private void Recalculate(object sender, EventArgs e)
    {
        if (DataContext is PoViewModel model)
        {
            model.Recalc();
        }
    }

    private void itemsList_EditCommited(object sender, EditCommittedEventArgs args)
    {
        if (DataContext is PoViewModel model)
        {
            // Passes only the committed row, unlike the other handlers, which call Recalc with no
            // argument.
            model.Recalc(args.Item);
        }
    }

    private void deleteitems_click(object sender, RoutedEventArgs e)
    {
        if (DataContext is PoViewModel model)
        {
            model.DeletePoItems();
        }
    }

    private void copyitems_click(object sender, RoutedEventArgs e)
    {
        if (DataContext is PoViewModel model)
        {
            // OfType drops selected objects that are not poitem, so an empty or mixed selection
            // passes an empty or filtered sequence.
            var selected = itemsList.Selection.GetSelectedItems().OfType<poitem>();
            model.CopyPoItems(selected);
        }
    }

    private void DateIssued_Changed(object sender, EditCommittedEventArgs args)
    {
        if (DataContext is PoViewModel model)
        {
            model.UpdateDates();
        }
    }
}
