/*
 * Plain data records for labor time entries. JobLabor carries who worked, on which job and code,
 * the hours by type and the clock times. Labor adds costs, pay and a timecard link.
 */
using System;
using System.Text.Json.Serialization;

namespace Cards.Documents;

public class Labor : JobLabor
{
    public decimal Cost { get; set; }

    public decimal DtCost { get; set; }

    public decimal OtCost { get; set; }

    public decimal VacationPay { get; set; }

    public decimal WCPay { get; set; }

    /// <summary>
    /// Wage is recomputed on each read from the stored amounts and adds Travel and Subs but not
    /// WCPay. For example, Cost 100, OtCost 30 and Travel 10 give 140.
    /// </summary>
    public decimal Wage => Cost + OtCost + DtCost + VacationPay + Travel + Subs;

    public decimal Rate { get; set; }

    public string WCCode { get; set; }

    public DateTime PayDate { get; set; }

    public string timecardId { get; set; }
}

public class JobLabor
{
    public string Department { get; set; }

    public string Code { get; set; }

    public string Extra { get; set; }

    public decimal DtHours { get; set; }

    public string FirstName { get; set; }

    public string LastName { get; set; }

    [JsonIgnore]
    public string Name => $"{LastName}, {FirstName}";

    public decimal Hours { get; set; }

    public string Id { get; set; }

    public string Job { get; set; }

    public decimal OtHours { get; set; }

    public decimal Subs { get; set; }

    public decimal Travel { get; set; }

    public DateTime TimeIn { get; set; }

    public DateTime TimeOut { get; set; }

    public DateTime DateIn => TimeIn.Date;

    public bool TnM { get; set; } = false;

}
