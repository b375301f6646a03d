/*
 * Pairs the vacation accrual entry control with its view model, which holds the accrual date and
 * hour count; both setters go through the base class's Set so bound fields get change
 * notifications.
 */
using System.Windows;
using System.Windows.Controls;

using Calteto.Repository;
using Calteto.Tools;
namespace DorriRio.Payroll;
/// <summary>
/// Interaction logic for AddVacationAccrualView.xaml
/// </summary>
public partial class AddVacationAccrualView : UserControl
{
    public AddVacationAccrualView()
    {
        InitializeComponent();
    }
}
public class AddVacationAccrualViewModel : CardsViewModelBase
{
    public AddVacationAccrualViewModel(ILocator loc): base(loc)
    {

    }

    private DateTime _date;
    public DateTime Date { get { return _date; } set { Set(ref _date, value); } }

    private decimal _hours;
    public decimal Hours { get { return _hours; } set { Set(ref _hours, value); } }
}
