/*
 * Holds payroll time-ticket data for WPF binding: each ticket has an employee, a clock-in time and
 * a week-ending value, and keeps a Category that groups it either by day or as Misc. Changing
 * TimeIn, directly or through ChangeCategory, recalculates Category, and the ticket's entries live
 * in its EmployeeTime collection. A template selector picks a display template by employee status.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Calteto.Documents;
using Cards.Documents;
using Calteto.Tools;
namespace DorriRio.Payroll;
public class ActiveEmployeeTemplateSelector : DataTemplateSelector
{
    /// <summary>
    /// Chooses InActiveEmployee only for an employee whose IsActive is false; any other item,
    /// including null or a non-employee object, gets ActiveEmployee, and either template stays null
    /// until set, for example from XAML.
    /// </summary>
    public override DataTemplate? SelectTemplate(object item, DependencyObject container)
    {
        if (item is employee emp)
        {
            if (emp.IsActive)
            {
                return ActiveEmployee;
            }
            return InActiveEmployee;
        }
        return ActiveEmployee;
    }

    public DataTemplate? ActiveEmployee { get; set; }
    public DataTemplate? InActiveEmployee { get; set; }
}
public class EmployeeTicket : TDocument, ISchedulerItem
{
    public EmployeeTicket()
    {
        // Created once here with this ticket and the name EmployeeTime; the EmployeeTime property
        // only exposes it and has no setter.
        _employeetime = new(this, "EmployeeTime");
    }

    private object? _category;
    public object? Category
    {
        get { return _category; }
        set { Set(ref _category, value); }
    }

    /// <summary>
    /// A DateTime replaces the year, month and day of TimeIn while keeping its hour, minute and
    /// second, so 08:30:15 stays 08:30:15 on the new day; milliseconds are dropped, and any other
    /// value, such as the string Misc, is ignored.
    /// </summary>
    public void ChangeCategory(object cat)
    {
        if (cat is DateTime dt)
        {
            TimeIn = new(dt.Year, dt.Month, dt.Day, TimeIn.Hour, TimeIn.Minute, TimeIn.Second);
        }
    }

    private string _employeeId = string.Empty;
    public string EmployeeId
    {
        get { return _employeeId; }
        set { Set(ref _employeeId, value); }
    }

    private DateTime _timeIn;
    public DateTime TimeIn
    {
        get { return _timeIn; }
        set
        {
            // Category is recomputed only when Set reports that TimeIn actually changed.
            if (Set(ref _timeIn, value))
            {
                SetCategory();
            }
        }
    }
    /// <summary>
    /// Category becomes "Misc" when TimeIn's next Saturday differs from WeekEndingDate, otherwise it is
    /// TimeIn's date. It is recomputed only when TimeIn changes, not when WeekEndingDate does.
    /// </summary>
    void SetCategory()
    {
        if (IsMisc)
        {
            Category = "Misc";
            return;
        }
        Category = _timeIn.Date;
    }

    bool IsMisc
    {
        get
        {
            // Compares the NextSaturday of TimeIn, converted by ToLong, with the stored integer
            // WeekEndingDate; any mismatch marks the ticket Misc.
            return TimeIn.NextSaturday().ToLong() != WeekEndingDate;
        }
    }

    private int _weekEndingDate;
    public int WeekEndingDate
    {
        get { return _weekEndingDate; }
        set { Set(ref _weekEndingDate, value); }
    }

    private ObservableDocumentCollection<EmployeeTicketEntry> _employeetime;
    public ObservableDocumentCollection<EmployeeTicketEntry> EmployeeTime { get { return _employeetime; } }
}
public class EmployeeTicketEntry : SubDocument
{
    public EmployeeTicketEntry()
    {
        
    }
    private string _ticketId = string.Empty;
    public string TicketId
    {
        get { return _ticketId; }
        set { Set(ref _ticketId, value); }
    }
    private double _hours;
    public double Hours { get { return _hours; } set { Set(ref _hours, value); } }

    private string _code = string.Empty;
    public string Code { get { return _code; } set { Set(ref _code, value); } }
}
/// <summary>
/// Key starts empty and Items starts as an empty collection, so neither is null unless a caller
/// assigns null.
/// </summary>
public class GroupItem<T>
{
    public string Key { get; set; } = string.Empty;
    public ObservableCollection<object> Items { get; set; } = new ObservableCollection<object>();
}
