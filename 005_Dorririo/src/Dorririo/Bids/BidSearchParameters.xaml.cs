/*
 * A WPF user control whose code-behind adds only EstimatorVisibility, a Visibility dependency
 * property that defaults to Visible and can be set or bound by a host.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorriRio.Bids
{
    /// <summary>
    /// Interaction logic for BidSearchParameters.xaml
    /// </summary>
    public partial class BidSearchParameters : UserControl
    {
        /// <summary>
        /// The default of Visible applies until a host assigns Hidden or Collapsed.
        /// </summary>
        public static readonly DependencyProperty EstimatorVisibilityProperty =
            DependencyProperty.Register(nameof(EstimatorVisibility), typeof(Visibility),typeof(BidSearchParameters),new PropertyMetadata(Visibility.Visible));
    

        public BidSearchParameters()
        {
            InitializeComponent();
        }

        public Visibility EstimatorVisibility
        {
            get { return (Visibility)GetValue(EstimatorVisibilityProperty); }
            set { SetValue(EstimatorVisibilityProperty, value); }
        }
    }
}
