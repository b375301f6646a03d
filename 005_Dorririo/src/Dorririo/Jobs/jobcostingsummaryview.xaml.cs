/*
 * Exposes three dependency properties that a host sets to drive the costing summary: the item to
 * show, whether rates are read-only, and whether they are visible. A copy handler puts the item's
 * display price on the clipboard only when that item implements IBidRates.
 */
using System.Windows;
using System.Windows.Controls;
using Cards.Documents;

namespace DorriRio.Jobs;

/// <summary>
/// Costing summary view. Shows the <see cref="CurrentItem"/> pushed in by its
/// host, with options for the rates' read-only state and visibility.
/// </summary>
public partial class JobCostingSummaryView : System.Windows.Controls.UserControl
{
    /// <summary>
    /// Typed as object so any item can be pushed in, which is why the copy handler checks its type
    /// before use.
    /// </summary>
    public static readonly DependencyProperty CurrentItemProperty =
        DependencyProperty.Register(
            nameof(CurrentItem),
            typeof(object),
            typeof(JobCostingSummaryView),
            new PropertyMetadata(null));

    /// <summary>
    /// Defaults to true, so rates stay read-only unless the host sets this to false.
    /// </summary>
    public static readonly DependencyProperty RatesReadOnlyProperty =
        DependencyProperty.Register(
            nameof(RatesReadOnly),
            typeof(bool),
            typeof(JobCostingSummaryView),
            new PropertyMetadata(true));

    public static readonly DependencyProperty RatesVisibilityProperty =
        DependencyProperty.Register(
            nameof(RatesVisibility),
            typeof(Visibility),
            typeof(JobCostingSummaryView),
            new PropertyMetadata(Visibility.Visible));

    public JobCostingSummaryView()
    {
        InitializeComponent();
    }

    public object CurrentItem
    {
        get => GetValue(CurrentItemProperty);
        set => SetValue(CurrentItemProperty, value);
    }

    public bool RatesReadOnly
    {
        get => (bool)GetValue(RatesReadOnlyProperty);
        set => SetValue(RatesReadOnlyProperty, value);
    }

    public Visibility RatesVisibility
    {
        get => (Visibility)GetValue(RatesVisibilityProperty);
        set => SetValue(RatesVisibilityProperty, value);
    }

    // Copies the current item's display price to the clipboard.
    private void Copy_DisplayPrice(object sender, RoutedEventArgs e)
    {
        // Any other item, or null, leaves the clipboard untouched.
        if (CurrentItem is IBidRates rate)
            System.Windows.Clipboard.SetText(rate.DisplayPrice.ToString());
    }
}
