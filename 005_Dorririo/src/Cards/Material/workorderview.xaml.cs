using System;
using System.Windows;
using System.Windows.Controls;
using Dorririo.UI;
using Calteto.UI.Tools;
using Calteto.UI.Tools.BaseControls;
using DevExpress.XtraReports.UI;
using System.Windows.Media.Media3D;
using DevExpress.Pdf;
using DevExpress.ReportDesigner;
using DevExpress.Mvvm.Native;
using Calteto.Tools;
using Cards.Reports;
using Cards.Documents;

namespace Cards.Material
{
    /// <summary>
    /// Interaction logic for WorkOrderView.xaml
    /// </summary>
    public partial class WorkOrderView : BaseUserControl
    {
        public WorkOrderView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Editing the taxes amount calls CalcTaxRate rather than Recalc, so the rate follows the
        /// entered taxes instead of the taxes being overwritten from the rate.
        /// </summary>
        private void taxes_OnEditEnded(object sender, EventArgs e)
        {
            if (DataContext is WorkOrderViewModel ViewModel)
                ViewModel.CalcTaxRate();
        }

        /// <summary>
        /// Each handler acts only when DataContext is a WorkOrderViewModel; before binding, or with
        /// another context, the edit is ignored.
        /// </summary>
        private void Taxrate_OnEditEnded(object sender, EventArgs e)
        {
            if (DataContext is WorkOrderViewModel ViewModel)
                ViewModel.Recalc(null);
        }

        /// <summary>
        /// Shared by the unnamed edit field next to the tax rate; passes null, as the other recalc
        /// handlers do.
        /// </summary>
        private void Recalculate(object sender, EventArgs e)
        {
            if (DataContext is WorkOrderViewModel ViewModel)
                ViewModel.Recalc(null);
        }

        private void MovePartPrevious_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Totals are recomputed after each committed cell edit in the item grid.
        /// </summary>
        private void itemsGrid_EditCommited(object sender, EditCommittedEventArgs args)
        {
            if (DataContext is WorkOrderViewModel ViewModel)
                ViewModel.Recalc(null);
        }

        private void Deleteworkorderitems_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is WorkOrderViewModel ViewModel)
                ViewModel.Deleteworkorderitems();
        }

        /// <summary>
        /// Dates are updated only on commit, not on each keystroke.
        /// </summary>
        private void Date_Changed(object sender, EditCommittedEventArgs args)
        {
            if (DataContext is WorkOrderViewModel ViewModel)
                ViewModel.UpdateDates();
        }
    }
}
