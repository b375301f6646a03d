/*
 * Labor report view model that passes only its locator on to BaseReport.
 */
using System.Windows;
using Calteto.Repository;
using Calteto.Tools;
namespace DorriRio.Payroll;
public class LaborReportViewModel : BaseReport
{
    public LaborReportViewModel(FrameworkElement header, FrameworkElement grid, ILocator loc): base(loc)
    { 
    }
}
