/*
 * Code-behind for a job grid view that swaps the grid's column set among five layouts stored as
 * resources, and routes grid events to the JobManagerViewModel taken from DataContext. Each layout
 * toggle calls layout_checked, which applies the matching column collection and then unchecks the
 * other toggles. Double clicks and edit requests open a job's info, folder or bid through the view
 * model. A committed edit refreshes totals and, for extras whose job has a zero SOV amount,
 * recomputes that job's status percent. Layout swaps are bracketed by AddBusyTask and
 * RemoveBusyTask on the view model.
 */
using System;
using Cards.Documents;
using Cards.Reports;
using DevExpress.XtraReports.UI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Calteto.Repository;
using Calteto.UI.Tools;
using Calteto.UI.Tools.BaseControls;
using DevExpress.Pdf;
using DevExpress.XtraPrinting;
using Dorririo;

namespace DorriRio.Jobs
{
    public partial class JobManagerWpfView : BaseUserControl, ILocatorConstructor
    {
        public JobManagerWpfView(ILocator loc)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Applies the JobItemColumns resource, with BeginInit and EndInit batching the column
        /// replacement. If the resource is missing or not an EditColumnCollection, or editview is
        /// null, the columns stay as they are but the busy task is still added and removed.
        /// </summary>
        void SetMainLayout()
        {
            vm?.AddBusyTask();
            if (Resources["JobItemColumns"] is EditColumnCollection columns && editview != null)
            {
                editview.BeginInit();
                editview.Columns = columns;
                editview.EndInit();
            }
            vm?.RemoveBusyTask();
        }
        /// <summary>
        /// This is null when DataContext is not a JobManagerViewModel, which is why the layout
        /// methods call it with ?.
        /// </summary>
        JobManagerViewModel vm => DataContext as JobManagerViewModel;
        ILocator Locator => vm.Locator;

        void SetBillingLayout()
        {
            vm?.AddBusyTask();
            if (Resources["BillingColumns"] is EditColumnCollection columns && editview != null)
            {
                editview.BeginInit();
                editview.Columns = columns;
                editview.EndInit();
            }
            vm?.RemoveBusyTask();
        }

        /// <summary>
        /// Ctrl+double-click opens the folder instead of the job info. When the clicked item is not
        /// an IJob, the parameterless overloads are called instead.
        /// </summary>
        void EditView_ItemDoubleClick(object sender, RowDoubleClickEventArgs ad)
        {
            if (DataContext is JobManagerViewModel manager)
            {
                if (ad.Item is IJob job)
                {
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        manager.OpenFolder(job);
                        return;
                    }


                    manager.OpenJobInfo(job);
                }
                else
                {
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        manager.OpenFolder();
                        return;
                    }

                    manager.OpenJobInfo();
                }
            }
        }

        /// <summary>
        /// The two type checks run independently, so an object implementing both IJob and IJobExtra
        /// opens both the job info and the bid.
        /// </summary>
        void manager_RequestEditItem(object obj)
        {
            if (DataContext is JobManagerViewModel manager)
            {
                if (obj is IJob job)
                {
                    manager.OpenJobInfo(job);
                }

                if (obj is IJobExtra creq)
                {
                    manager.OpenBid(creq);
                }
            }
        }

        /// <summary>
        /// Expanding a job row loads its billing details, and rows that are not jobs are ignored.
        /// </summary>
        void manager_ChildrenExpanded(object obj)
        {
            if (obj is IJob job)
            {
                vm?.LoadBillingDetails(job);
            }
        }

        void manager_EditCommited(object sender, EditCommittedEventArgs args)
        {
            if (DataContext is JobManagerViewModel manager)
            {
                // Totals are refreshed on every committed edit, before the extra-specific handling
                // below.
                manager.RefreshTotals();
                if (args.Item is IJobExtra jex)
                {
                    var job = jobEX.Job(jex, Locator);
                    // The status percent is recomputed only when the owning job's SOVAmount is
                    // exactly zero. For example, editing an extra of a job with SOVAmount 0
                    // triggers it, while a job with SOVAmount 1500 keeps its percent.
                    if (job != null && job.SOVAmount == .0M)
                    {
                        jobEX.RefreshStatusPercent(job, Locator);
                    }
                }
            }
        }

        void SetSalesTaxLayout()
        {
            vm?.AddBusyTask();
            if (Resources["SalesTaxColumns"] is EditColumnCollection columns && editview != null)
            {
                editview.BeginInit();
                editview.Columns = columns;
                editview.EndInit();
            }
            vm?.RemoveBusyTask();
        }
        void SetSOVLayout()
        {
            // Exceptions raised while applying JobSOVColumns are passed to Locator.SendError, and
            // RemoveBusyTask still runs afterwards.
            try
            {
                vm?.AddBusyTask();
                if (Resources["JobSOVColumns"] is EditColumnCollection columns && editview != null)
                {
                    editview.BeginInit();
                    editview.Columns = columns;
                    editview.EndInit();
                }
            }
            catch (Exception e)
            {
                Locator.SendError(e);
            }

            vm?.RemoveBusyTask();
        }


        void SetScopeLayout()
        {
            vm?.AddBusyTask();
            if (Resources["JobScopeColumns"] is EditColumnCollection columns && editview != null)
            {
                editview.BeginInit();
                editview.Columns = columns;
                editview.EndInit();
            }
            vm?.RemoveBusyTask();
        }

        void layout_checked(object sender, RoutedEventArgs e)
        {
            // The sender is matched by reference against the five toggles. A sender that matches
            // none of them changes no columns but still leads to all five being unchecked.
            if (sender == mainlayout)
                SetMainLayout();
            else if (sender == billinglayout)
                SetBillingLayout();
            else if (sender == taxlayout)
                SetSalesTaxLayout();
            else if (sender == sovlayout)
                SetSOVLayout();
            else if (sender == scopelayout)
                SetScopeLayout();

            UnCheckOtherLayouts(sender);
        }

        void UnCheckOtherLayouts(object sender)
        {
            // Before the control is loaded, nothing is unchecked, so toggles checked during
            // initialization keep their state.
            if (IsLoaded)
            {
                if (sender != mainlayout)
                    mainlayout.IsChecked = false;

                if (sender != billinglayout)
                    billinglayout.IsChecked = false;

                if (sender != taxlayout)
                    taxlayout.IsChecked = false;

                if (sender != sovlayout)
                    sovlayout.IsChecked = false;

                if (sender != scopelayout)
                    scopelayout.IsChecked = false;
            }
        }

        void ExportToExcel_Click(object sender, RoutedEventArgs e)
        {
            // The editview control itself is handed to the exporter.
            ExcelJobExporter exporter = new ExcelJobExporter();
            exporter.Export(editview);
        }
    }
}
