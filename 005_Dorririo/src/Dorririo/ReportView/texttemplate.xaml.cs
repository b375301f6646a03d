/*
 * Code-behind for the TextTemplate control, plus ReportGroups, named string constants for report
 * groups.
 */
using System.Windows;
using System.Windows.Controls;
using Cards.Reports;
using Cards.Documents;
namespace DorriRio.ReportView;
/// <summary>
/// Interaction logic for TextTemplate.xaml
/// </summary>
public partial class TextTemplate
{
    public TextTemplate()
    {
        InitializeComponent();
    }
}
public class ReportGroups
{
    /// <summary>
    /// Being const, these values are compiled into each caller, so changing one here needs callers
    /// rebuilt.
    /// </summary>
    public const string Billing = "Billing";
    public const string Payroll = "Payroll";
    public const string Job = "Job";
    public const string Labor = "Labor";
    public const string PurchaseOrder = "PurchaseOrder";
    public const string WorkOrder = "WorkOrder";
    public const string Shipper = "Shipper";
}
