/*
 * Represents one employee's line on a time ticket, with fields for the employee, department, hours
 * type, start time, hours and flags, each set through the sub-document's Set helper. Assigning
 * Employee copies its department, name and id into the entry. The JSON attributes leave out TimeIn
 * and Hours when they are null, and Travel, Travel_X2 and Subs when they are false, while Foreman
 * is always written. TimeTicketExtensions looks up the employee by EmployeeId through a locator
 * cache.
 */
using System.Text.Json.Serialization;
using Calteto.Documents;
using Calteto.Repository;
using Calteto.Services;

namespace Cards.Documents;

public class TimeTicketEnrty : SubDocument
{
    string _ticketId;
    string _employeeId;
    decimal? _hours;
    string _name;
    bool _travel, _subs, _travelx2, _foreman;
    string _department;
    DateTime? _timeIn;
    HoursType? _hoursType;
    employee emp;

    public string TicketId { get => _ticketId; set => Set(ref _ticketId, value); }
    public string EmployeeId { get => _employeeId; set => Set(ref _employeeId, value); }
    /// <summary>
    /// The cached employee is returned only while its Id equals EmployeeId, so changing EmployeeId
    /// on its own makes this getter return null.
    /// </summary>
    [JsonIgnore] public employee Employee { get => emp?.Id == EmployeeId ? emp : null; set { emp = value; SetEmployee(value); RaisePropertyChanged("Employee"); } }
    public HoursType? HoursType { get => _hoursType; set => Set(ref _hoursType, value); }
    public string Department { get => _department; set => Set(ref _department, value); }
    public string Name { get => _name; set => Set(ref _name, value); }
    void SetEmployee(employee emp)
    {
        try
        {
            // A null employee clears Department, Name and EmployeeId; any exception is sent to the
            // error service and is not rethrown.
            Department = emp?.Department;
            Name = emp?.Name;
            EmployeeId = emp?.Id;
        }
        catch (Exception ex)
        {
            ErrorServiceFactory.Current.SendAsync(ex);
        }
    }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonConverter(typeof(NullableWallClockDateConverter))]
    public DateTime? TimeIn
    {
        get => _timeIn;
        set => Set(ref _timeIn, WallClockDate.Of(value));
    }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public decimal? Hours { get => _hours; set => Set(ref _hours, value); }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)] public bool Travel { get => _travel; set => Set(ref _travel, value); }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)] public bool Travel_X2 { get => _travelx2; set => Set(ref _travelx2, value); }
    public bool Foreman { get => _foreman; set => Set(ref _foreman, value); }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)] public bool Subs { get => _subs; set => Set(ref _subs, value); }
}
public static class TimeTicketExtensions
{
    public static employee GetEmployee(this TimeTicketEnrty t, ILocator loc)
    {
        return loc.CacheItem<employee>(t.EmployeeId);
    }
}
