/*
 * Code-behind for the job audit grid. Layout buttons swap the grid's column set for one of the
 * collections in the control's resources, which come from the JobManagerColumns dictionary merged
 * in the constructor. The other grid events are routed to the JobAuditViewModel found in
 * DataContext. A double-click opens a folder or job info, an edit request opens job info or a bid,
 * and expanding a row loads billing details. Committed edits refresh totals.
 */
using Cards.Documents;
using Dorririo.Jobs;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Calteto.UI.Tools;
using Calteto.UI.Tools.BaseControls;

namespace DorriRio.Jobs
{
    /// <summary>
    /// Interaction logic for JobAuditView.xaml
    /// </summary>
    public partial class JobAuditView : LocatorUserControl
    {
        /// <summary>The view locator creates views without arguments: the columns are made here.</summary>
        public JobAuditView() : this(new JobManagerColumns()) { }

        public JobAuditView(JobManagerColumns jcol) : base()
        {
            // Merged before InitializeComponent so the column collections are already in Resources
            // when the XAML loads.
            this.Resources.MergedDictionaries.Add(jcol);
            InitializeComponent();
        }

        private void SetMainLayout_Clicked(object sender, RoutedEventArgs e)
        {
            SetMainLayout();

        }

        private void SetMainLayout()
        {
            // The busy task brackets the swap. If the key is missing or is not an
            // EditColumnCollection, the grid keeps its current columns.
            this.vm?.AddBusyTask();
            var col = this.Resources["JobItemColumns"] as EditColumnCollection;
            if (col != null)
            {
                // BeginInit and EndInit wrap the column replacement so the grid processes it as
                // one initialization step.
                this.manager.BeginInit();
                this.manager.Columns = col;
                this.manager.EndInit();
            }
            this.vm?.RemoveBusyTask();
        }

        /// <summary>
        /// Null when DataContext is not a JobAuditViewModel; calls through it are then skipped.
        /// </summary>
        JobAuditViewModel? vm => this.DataContext as JobAuditViewModel;


        private void SetBillingLayout_Clicked(object sender, RoutedEventArgs e)
        {
            vm?.AddBusyTask();
            var col = this.Resources["BillingColumns"] as EditColumnCollection;
            if (col != null)
            {
                this.manager.BeginInit();
                this.manager.Columns = col;
                this.manager.EndInit();
            }
            vm?.RemoveBusyTask();
        }

        private void SetDetailingLayout_Clicked(object sender, RoutedEventArgs e)
        {
        }

        private void EditView_ItemDoubleClick(object sender, RowDoubleClickEventArgs ad)
        {
            var vm = DataContext as JobAuditViewModel;
            if (vm != null)
            {
                // For an IJob row, Ctrl+double-click opens that job's folder and a plain
                // double-click opens its info. For any other row, the parameterless overloads are
                // used.
                if (ad.Item is IJob id)
                {
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                        vm.OpenFolder(id);
                    else
                        vm.OpenJobInfo(id);
                }
                else if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    vm.OpenFolder();
                }
                else
                    vm.OpenJobInfo();
            }
        }

        private void manager_RequestEditItem(object obj)
        {
            var vm = DataContext as JobAuditViewModel;
            if (vm != null)
            {
                if (obj is IJob id)
                {
                    vm.OpenJobInfo(id);
                }
                // Not an else branch, so an item that implements both IJob and IJobExtra opens job
                // info and the bid. The bid is skipped when there is no Locator.
                if (obj is IJobExtra je && Locator != null)
                {
                    vm.OpenBid(je, Locator);
                }
            }
        }

        private void manager_ChildrenExpanded(object obj)
        {
            // Only IJob rows load billing details; other expanded items are ignored.
            if (obj is IJob id)
            {
                vm?.LoadBillingDetails(id);
            }
        }

        private void manager_EditCommited(object sender, EditCommittedEventArgs args)
        {
            var vm = this.DataContext as JobAuditViewModel;
            if (vm != null)
            {
                // Totals are refreshed after every committed edit. For an IJobExtra, the owning
                // job's status percent is recomputed only when its SOVAmount is exactly zero.
                vm.RefreshTotals();
                if(args.Item is IJobExtra je)
                {
                    var job = je.Job(this.Locator);
                    if (job != null && job.SOVAmount == 0.0m)
                    {
                        job.RefreshStatusPercent(Locator);
                    }
                }
            }
        }

        private void SetSalesTaxLayout_Clicked(object sender, RoutedEventArgs e)
        {
            this.vm?.AddBusyTask();
            // Same swap as the other layouts, using the sales tax column set.
            var col = this.Resources["SalesTaxColumns"] as EditColumnCollection;
            if (col != null)
            {
                this.manager.BeginInit();
                this.manager.Columns = col;
                this.manager.EndInit();
            }
            this.vm?.RemoveBusyTask();
        }

        private void SetSOVLayout_Clicked(object sender, RoutedEventArgs e)
        {
            this.vm?.AddBusyTask();
            // Same swap again, using the SOV column set.
            var col = this.Resources["JobSOVColumns"] as EditColumnCollection;
            if (col != null)
            {
                this.manager.BeginInit();
                this.manager.Columns = col;
                this.manager.EndInit();
            }
            this.vm?.RemoveBusyTask();
        }
    }
}
