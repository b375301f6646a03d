/*
 * Hosts the bid summary panel and asks the BidsViewModel in DataContext to recalculate the current
 * bid when a grid text box loses focus, an edit ends or a menu item is checked. With any other
 * DataContext these events do nothing. Dependency properties let a parent bind the shown item,
 * rate read-only state (default true) and rate visibility (default Visible).
 */
using Cards.Documents;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DorriRio.Bids
{
    /// <summary>
    /// Interaction logic for BidSummaryView.xaml
    /// </summary>
    public partial class BidSummaryView : System.Windows.Controls.UserControl
    {
        public BidSummaryView()
        {
            InitializeComponent();
        }


        #region Bindable dependency properties

        public static readonly DependencyProperty CurrentItemProperty =
            DependencyProperty.Register(nameof(CurrentItem), typeof(object), typeof(BidSummaryView),
                new PropertyMetadata(null));

        public object CurrentItem
        {
            get => GetValue(CurrentItemProperty);
            set => SetValue(CurrentItemProperty, value);
        }
        public static readonly DependencyProperty RatesReadOnlyProperty =
            DependencyProperty.Register(nameof(RatesReadOnly), typeof(bool), typeof(BidSummaryView),
                new PropertyMetadata(true));

        public bool RatesReadOnly
        {
            get => (bool)GetValue(RatesReadOnlyProperty);
            set => SetValue(RatesReadOnlyProperty, value);
        }

        public static readonly DependencyProperty RatesVisibilityProperty =
            DependencyProperty.Register(nameof(RatesVisibility), typeof(Visibility), typeof(BidSummaryView),
            new PropertyMetadata(Visibility.Visible));

        public Visibility RatesVisibility
        {
            get => (Visibility)GetValue(RatesVisibilityProperty);
            set => SetValue(RatesVisibilityProperty, value);
        }
        #endregion  // Bindable dependency properties
 
        private void Grid_LostFocus_1(object sender, RoutedEventArgs e)
        {
            // LostFocus bubbles up from every child, so only focus leaving a TextBox triggers a
            // recalc and other controls are ignored.
            if (e.OriginalSource is TextBox)
                (DataContext as BidsViewModel)?.RecalcCurrentBid();
        }

        private void Recalc_EditEnded(object sender, EventArgs e) => Recalc();

        /// <summary>
        /// Shared by the edit-ended and menu-checked handlers; the null-conditional call makes it a
        /// no-op while DataContext is missing or another type.
        /// </summary>
        private void Recalc() => (DataContext as BidsViewModel)?.RecalcCurrentBid();

 

        private void MenuItem_Checked(object sender, RoutedEventArgs e)
        {
            Recalc();
        }

        private void Copy_DisplayPrice(object sender, RoutedEventArgs e)
        {
            if (DataContext is BidsViewModel vm)
            {
                // Reads the view model's CurrentItem, not this control's CurrentItem property;
                // nothing is copied unless that item implements IBidRates.
                if (vm.CurrentItem is IBidRates rates)
                {
                    string sText = ((IDisplayPrice)rates).DisplayPrice.ToString();
                    vm.Clipboard.SetText(sText);
                }
            }
        }
    }
}
