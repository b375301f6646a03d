/*
 * Holds a work code's settings and its dated list of rates for an employee, with each property
 * setter going through Set. Rate picks the latest rate in effect on a date and adds RateOffset,
 * and NightRate builds on it. Equals and GetHashCode key on the trimmed Code, while
 * JobCodeComparer keys on the Code exactly as stored, so the two treat surrounding spaces
 * differently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calteto.Documents;
using Calteto.Tools;
using System.Text.Json.Serialization;

namespace Cards.Documents;

/// <summary>
/// Work code as attached to <see cref="IEmployee"/>s
/// </summary>
public partial class jobcode : SubDocument
{
    private ObservableDocumentCollection<rate> _rates;

    #region Variables

    private string _code;
    private string _description;
    private string _dts;
    private bool _exHrs;
    private bool _incVac;
    private bool? _isClockable;
    private bool _isDefault;
    private bool? _jobRequired;
    private decimal _rateOffset;
    private string _ur;
    private string _wc;
    private bool _workmensCompExempt;

    #endregion


    /// <summary>
    /// Gives Rates an empty collection owned by this document under the Rates name.
    /// </summary>
    protected override void InitCollections()
    {
        _rates = new(this, nameof(Rates));
    }



    public string Code
    {
        get => _code;
        set => Set(ref _code, value);
    }

    public string Description
    {
        get => _description;
        set => Set(ref _description, value);
    }

    public string Dts
    {
        get => _dts;
        set => Set(ref _dts, value);
    }

    public bool ExHrs
    {
        get => _exHrs;
        set => Set(ref _exHrs, value);
    }

    public bool IncVac
    {
        get => _incVac;
        set => Set(ref _incVac, value);
    }

    public bool? IsClockable
    {
        get => _isClockable;
        set => Set(ref _isClockable, value);
    }

    public bool IsDefault
    {
        get => _isDefault;
        set => Set(ref _isDefault, value);
    }

    public bool? JobRequired
    {
        get => _jobRequired;
        set => Set(ref _jobRequired, value);
    }

    public decimal RateOffset
    {
        get => _rateOffset;
        set => Set(ref _rateOffset, value);
    }

    public ObservableDocumentCollection<rate> Rates
    {
        get => _rates;
        // Assigning null installs a fresh empty collection, so Rate and AddRate do not meet a null
        // Rates through this setter.
        set => Set(ref _rates, value ?? new(this, nameof(Rates)));
    }

    public string Ur
    {
        get => _ur;
        set => Set(ref _ur, value);
    }

    public string Wc
    {
        get => _wc;
        set => Set(ref _wc, value);
    }

    public bool WorkmensCompExempt
    {
        get => _workmensCompExempt;
        set => Set(ref _workmensCompExempt, value);
    }

    /// <summary>
    /// Example: Code "W1" with Description "Welding" gives "W1 - Welding". A Description equal to
    /// the Code after trimming gives just "W1". A blank Code gives "".
    /// </summary>
    [JsonIgnore]
    public string DescriptionString
    {
        get
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (string.IsNullOrWhiteSpace(Code))
                return sb.ToString();

            sb.Append(Code);
            if (
                string.IsNullOrWhiteSpace(Description) ||
                this.Code.TrimNull() == this.Description.TrimNull()
            )
                return sb.ToString();

            sb.AppendFormat(" - {0}", Description);

            return sb.ToString();
        }
    }


    #region Methods

    public void AddRate(rate rate)
    {
        Rates.Add(rate);
    }

    /// <summary>
    /// Carries only the fields set below. Description, IsClockable, IsDefault, JobRequired,
    /// WorkmensCompExempt and Rates are not copied. The copy is added to the employee's Jobcodes
    /// and returned. A null employee returns null and adds nothing.
    /// </summary>
    public jobcode CopyTo(IEmployee emp)
    {
        if (emp == null)
            return null;

        var jobcode = new jobcode
        {
            Code = this.Code,
            Dts = this.Dts,
            ExHrs = this.ExHrs,
            IncVac = this.IncVac,
            RateOffset = this.RateOffset,
            Ur = this.Ur,
            Wc = this.Wc
        };
        emp.Jobcodes.Add(jobcode);
        return jobcode;
    }

    public override bool Equals(object obj)
    {
        if (obj is not jobcode jobcode)
            return false;

        // Equality trims the codes and is case-sensitive. GetHashCode hashes the trimmed code,
        // so codes differing only by surrounding space are equal and hash alike.
        return jobcode.Code.TrimNull() == this.Code.TrimNull();
    }

    public override int GetHashCode()
    {
        if (string.IsNullOrWhiteSpace(Code))
            return string.Empty.GetHashCode();

        return Code.Trim().GetHashCode();
    }

    /// <summary>
    /// Keeps rates whose ChangedOn date falls on or before date, then takes the latest ChangedOn,
    /// so same-day entries resolve by time. Example: with changes on Jan 1 and Mar 1, Feb 15 uses
    /// the Jan 1 rate. The result is null when no rate qualifies.
    /// </summary>
    public decimal? Rate(DateTime date, bool foreman = false, bool vacation = false)
    {
        var dt = date;
        var rate = Rates.Where(t => t.ChangedOn.Date <= dt)
            .OrderByDescending(t => t.ChangedOn)
            .FirstOrDefault();
        if (rate != null)
        {
            // The vacation rate ignores foreman and is returned without RateOffset.
            if (vacation) return rate.VacationRate;
            return (foreman ? rate.ForemanRate : rate.Rate) + RateOffset;
        }
        return null;
    }

    /// <summary>
    /// Takes the day rate including RateOffset, passes it through MathExt.RoundTo at 2, multiplies
    /// by 1.25 and rounds again. For example, a 20.00 rate gives 25.00.
    /// </summary>
    public decimal? NightRate(DateTime date, bool foreman = false)
    {
        var rate = this.Rate(date, foreman);
        if (!rate.HasValue)
            return null;

        return MathExt.RoundTo(
            MathExt.RoundTo(rate.Value, 2) * 1.25m, 2);
    }

    #endregion

}

/// <summary>
/// Compares Code ordinally with no trimming, so " A" and "A" differ here although jobcode.Equals
/// treats them as equal. A null Code hashes like an empty one.
/// </summary>
public class JobCodeComparer : IEqualityComparer<jobcode>
{
    public bool Equals(jobcode x, jobcode y)
    {
        if (ReferenceEquals(x, y)) return true;
        if (x == null || y == null) return false;
        return string.Equals(x.Code, y.Code, StringComparison.Ordinal);
    }

    public int GetHashCode(jobcode obj)
    {
        return obj?.Code?.GetHashCode() ?? string.Empty.GetHashCode();
    }
}
