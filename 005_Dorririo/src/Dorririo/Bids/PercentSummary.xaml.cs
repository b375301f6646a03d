/*
 * User control with one bindable ItemsSource property. It is typed as object with a null default,
 * so any value, whether a collection or not, can be bound from XAML.
 */
using Cards.Documents;
using System.Windows;
using System.Windows.Controls;

namespace DorriRio.Bids
{
    public partial class PercentSummary : UserControl
    {
        public PercentSummary()
        {
            InitializeComponent();

        }

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(
                nameof(ItemsSource),
                typeof(object),
                typeof(PercentSummary),
                new PropertyMetadata(null));


    }
}
