/*
 * Stores an employee's vacation hours for one date as a document. TimeIn and AllHours repeat Date
 * and Hours under other names and are left out of JSON.
 */
using System;
using System.Text.Json.Serialization;
using Calteto.Repository;

namespace Cards.Documents;

public class AccruedVacation : TDocument
{
    string _employeeId;
    DateTime _date;
    decimal _hours;

    public string EmployeeId {
        get => _employeeId;
        set => Set(ref _employeeId, value);
    }

    public DateTime Date {
        get => _date;
        set => Set(ref _date, value);
    }

    public decimal Hours {
        get => _hours;
        set => Set(ref _hours, value);
    }

    [JsonIgnore]
    public DateTime TimeIn => Date;
    [JsonIgnore]
    public decimal AllHours => Hours;
}
