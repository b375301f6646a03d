using System;
using System.Windows.Controls;

namespace DorriRio.Jobs
{
    /// <summary>
    /// Interaction logic for RatesView.xaml
    /// </summary>
    public partial class RatesView : UserControl
    {
        public RatesView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every edit control ends up here. The view re-raises the event as RecalcRequest with
        /// itself as the sender.
        /// </summary>
        private void Recalc_EditEnded(object sender, EventArgs e)
        {
            RecalcRequest?.Invoke(this, e);
        }

        public event EventHandler RecalcRequest;

        /// <summary>
        /// A handler rather than the name binding: the binder skips buttons of tabs not yet shown.
        /// </summary>
        private void GetTaxRate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            (DataContext as JobInfoViewModel)?.GetTaxRate();
        }
    }
}
