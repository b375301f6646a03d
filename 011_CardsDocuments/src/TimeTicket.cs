using System.Text.Json.Serialization;
using Calteto.Repository;

namespace Cards.Documents;

/// <summary>
/// A field time ticket: one job, code and day, with an entry per employee who worked it.
/// WeekEndingDate is the week's Saturday in DateTime.ToLong form.
/// </summary>
[SyncGroup(SyncGroups.TimeTickets, true)]
[CardsAuth(CardsAuthorization.FieldTickets)]
public class TimeTicket : TDocument
{
    string _job;
    string _code;
    string _description;
    decimal _hours, _showUp, _travel, _subs;
    HoursType? _hoursType;
    DateTime _timeIn;
    bool _tnm;
    int _weekEndingDate;
    ObservableDocumentCollection<TimeTicketEnrty> _employeeTickets;

    public TimeTicket()
    {
        _employeeTickets = new(this, nameof(EmployeeTickets));
    }

    public string Job { get => _job; set => Set(ref _job, value); }
    public string Code { get => _code; set => Set(ref _code, value); }
    public string Description { get => _description; set => Set(ref _description, value); }
    public decimal Hours { get => _hours; set => Set(ref _hours, value); }
    public HoursType? HoursType { get => _hoursType; set => Set(ref _hoursType, value); }

    [JsonConverter(typeof(WallClockDateConverter))]
    public DateTime TimeIn { get => _timeIn; set => Set(ref _timeIn, WallClockDate.Of(value)); }

    /// <summary>Ticket-level amounts; each crew row's Travel (Travel_X2 doubles it) and Subs flags say who gets them.</summary>
    public decimal Travel { get => _travel; set => Set(ref _travel, value); }
    public decimal Subs { get => _subs; set => Set(ref _subs, value); }
    public decimal ShowUp { get => _showUp; set => Set(ref _showUp, value); }
    public bool TnM { get => _tnm; set => Set(ref _tnm, value); }
    public int WeekEndingDate { get => _weekEndingDate; set => Set(ref _weekEndingDate, value); }

    public ObservableDocumentCollection<TimeTicketEnrty> EmployeeTickets
    {
        get => _employeeTickets;
        set => SetCollection(ref _employeeTickets, value);
    }

    public void AddEntry(TimeTicketEnrty entry)
    {
        entry.TicketId = Id;
        EmployeeTickets.Add(entry);
    }

    public void RemoveEntry(TimeTicketEnrty entry) => EmployeeTickets.Remove(entry);
}
