/*
 * Holds a quantity plus one DateTime exposed as both date and time. Setting date keeps the stored
 * time of day, and setting time keeps the stored calendar date. Both rebuild the value to whole
 * seconds, dropping milliseconds.
 */
using System;
using Calteto.Documents;

namespace Cards.Documents;

public class IntDateTime : PropertyChangedBase
{
    DateTime _date;
    decimal _Quan;

    public DateTime date
    {
        get { return _date; }
        set { this.SetDate(value); RaisePropertyChanged(nameof(date)); }
    }

    public decimal quan
    {
        get { return _Quan; }
        set { Set(ref _Quan, value); }
    }

    public DateTime time
    {
        get { return _date; }
        set { this.SetTime(value); RaisePropertyChanged(nameof(time)); }
    }

    private void SetDate(DateTime date)
    {
        _date = new DateTime(date.Year, date.Month, date.Day, _date.Hour, _date.Minute, _date.Second);
    }

    private void SetTime(DateTime time)
    {
        _date = new DateTime(_date.Year, _date.Month, _date.Day, time.Hour, time.Minute, time.Second);
    }
}
