/*
 * Code-behind for a rates control that passes ended edits and button clicks to the view model set
 * as its DataContext. An ended edit asks a BidsViewModel to recalculate the current bid. Each
 * button handler tries a BidsViewModel first, then a CompanyViewModel, and does nothing for any
 * other DataContext.
 */
using System;
using Calteto.UI.Tools;
using System.Windows;
using System.Windows.Controls;

namespace DorriRio.Bids;

public partial class BidRatesView : UserControl
{
    public BidRatesView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Handler for an edit-ended event from the XAML, so that changing a rate leads to a
    /// recalculation through Recalc.
    /// </summary>
    void Recalc_EditEnded(object sender, EventArgs e)
    {
        Recalc();
    }

    private void Recalc()
    {
        // Does nothing while DataContext is null or not a BidsViewModel; the button handlers below
        // also act on the company's default rates when the Company screen embeds this view.
        if (DataContext is BidsViewModel viewModel)
        {
            viewModel.RecalcCurrentBid();
        }
    }

    /// <summary>
    /// The copy, paste and default-rate handlers below check the DataContext in this same order:
    /// bid first, then company.
    /// </summary>
    void GetTaxRate_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is BidsViewModel viewModel)
        {
            viewModel.GetTaxRate();
        }
        else if (DataContext is CompanyViewModel company)
        {
            company.GetTaxRate();
        }
    }

    void CopyRate_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is BidsViewModel viewModel)
        {
            viewModel.CopyBidRates();
        }
        else if (DataContext is CompanyViewModel company)
        {
            company.CopyBidRates();
        }
    }

    void PasteRate_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is BidsViewModel viewModel)
        {
            viewModel.PasteBidRates();
        }
        else if (DataContext is CompanyViewModel company)
        {
            company.PasteBidRates();
        }
    }

    void SetDefaultRates_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is BidsViewModel viewModel)
        {
            viewModel.SetDefaultRates();
        }
        else if (DataContext is CompanyViewModel company)
        {
            company.SetDefaultRates();
        }
    }
}
