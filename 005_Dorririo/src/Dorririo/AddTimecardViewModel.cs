/*
 * Holds the entries for adding one timecard: date, hours, job, selected code, and clock-in and
 * clock-out times, plus foreman and no-lunch flags. Every property writes its backing field
 * through the inherited Set method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cards.Documents;
using Cards.Micro;

namespace DorriRio;

/// <summary>
/// Covers the timecard fields without the Foreman and NoLunch flags, which only the view model has.
/// </summary>
public interface IAddTimecard
{
    public IEnumerable<jobcode> Codes { get; set; }
    public DateTime Date { get; set; }
    public double? Hours { get; set; }
    public string Job { get; set; }
    public string SelectedCode { get; set; }
    public DateTime? TimeIn { get; set; }
    public DateTime? TimeOut { get; set; }
}

public class AddTimecardViewModel : ScreenViewModel, IAddTimecard
{
    /// <summary>
    /// This stays DateTime.MinValue until Date is assigned.
    /// </summary>
    private DateTime _date;
    private double? _hours;
    /// <summary>
    /// The empty start value keeps Codes non-null until something assigns it.
    /// </summary>
    public IEnumerable<jobcode> _codes = Enumerable.Empty<jobcode>();
    private string _job = string.Empty;
    /// <summary>
    /// SelectedCode stores a plain string in this field, and nothing here ties it to an entry in
    /// Codes.
    /// </summary>
    private string _jobcode = string.Empty;
    private DateTime? _timeIn;
    private DateTime? _timeOut;
    private bool foreman;
    private bool noLunch;

    /// <summary>
    /// The locator goes to the base class only.
    /// </summary>
    public AddTimecardViewModel(Calteto.Repository.ILocator loc) : base(loc)
    {
    }

    public IEnumerable<jobcode> Codes
    {
        get => _codes;
        set => Set(ref _codes, value);
    }

    public DateTime Date
    {
        get => _date;
        set => Set(ref _date, value);
    }

    public double? Hours
    {
        get => _hours;
        set => Set(ref _hours, value);
    }

    public string Job
    {
        get => _job;
        set => Set(ref _job, value);
    }

    public string SelectedCode
    {
        get => _jobcode;
        set => Set(ref _jobcode, value);
    }

    public DateTime? TimeIn
    {
        get => _timeIn;
        set => Set(ref _timeIn, value);
    }

    /// <summary>
    /// TimeIn and TimeOut are both nullable and are set independently of each other and of Hours.
    /// </summary>
    public DateTime? TimeOut
    {
        get => _timeOut;
        set => Set(ref _timeOut, value);
    }

    public bool Foreman
    {
        get => foreman;
        set => Set(ref foreman, value);
    }

    public bool NoLunch
    {
        get => noLunch;
        set => Set(ref noLunch, value);
    }
}
