/*
 * Shows a header and two editors for one value, an automatic one and a custom one, and switches
 * between them by the galvanize value of the data context. A click opens the custom editor, and
 * ending the edit raises EditEnded and hands visibility back to the data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Calteto.UI.Tools;

namespace DorriRio.Bids
{
    /// <summary>
    /// Interaction logic for BidGalv.xaml
    /// </summary>
    public partial class BidGalv : UserControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(BidGalv), new PropertyMetadata(null));

        public string Header
        {
            get { return (string)this.GetValue(HeaderProperty); }
            set { this.SetValue(HeaderProperty, value); }
        }

        public BidGalv()
        {
            this.InitializeComponent();
        }

        private void CustomValueClick(object sender, RoutedEventArgs e)
        {
            // Setting Visibility directly drops any binding on it, so the editors stay switched
            // until Recalc_EditEnded binds them again.
            this.customEditor.Visibility = System.Windows.Visibility.Visible;
            this.autoEditor.Visibility = System.Windows.Visibility.Hidden;
            this.customEditor.IsEditing = true;
        }

        public event EventHandler EditEnded;

        private void Recalc_EditEnded(object sender, EventArgs e)
        {
            EditEnded?.Invoke(this, e);
            // Restores the bindings that the click replaced, with opposite converters on the same
            // galvanize path.
            this.customEditor.SetBinding(VisibilityProperty, DefaultZeroBinding());
            this.autoEditor.SetBinding(VisibilityProperty, DefaultNotZeroBinding());
        }

        private Binding DefaultZeroBinding()
        {
            return new Binding("galvanize") { Converter = new ZeroVisibilityConverter() };
        }

        private Binding DefaultNotZeroBinding()
        {
            return new Binding("galvanize") { Converter = new NotZeroVisibilityConverter() };
        }
    }
}
