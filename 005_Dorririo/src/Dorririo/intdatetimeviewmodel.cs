/*
 * View model for entering a quantity, a date and a time. It wraps one IntDateTime record and
 * exposes its fields as quan, date and time, alongside bindable label, question and title text.
 * ShowInt, ShowDate and ShowTime are bool views over the three Visibility properties and are set
 * from the constructor flags. Loaded, called with the view, moves keyboard focus to the text box
 * chosen by Focus. quan, date and time read and write the record directly and raise no change
 * notices.
 */
using Cards.Documents;
using System.Windows;
using System.Windows.Controls;
namespace DorriRio;
public class IntDateTimeViewModel : Cards.Micro.ScreenViewModel
{
    string _dateLabel;
    Visibility _dateVisibility;
    string _intLabel;
    Visibility _intVisibility;
    string _question;
    string _timeLabel;
    Visibility _timeVisibility;
    string _title;
    IntDateTimeFocus focus;
    IntDateTime qd;

    public IntDateTimeViewModel(bool showInt,
                             bool showDate,
                             bool showTime,
                             Calteto.Repository.ILocator loc)
        : base(loc)
    {
        // An untouched form therefore yields quantity 1 and today's date.
        qd = new IntDateTime { quan = 1M, date = DateTime.Today };
        ShowInt = showInt;
        ShowTime = showTime;
        ShowDate = showDate;
    }

    /// <summary>
    /// Passing anything other than an IntDateTimeView does nothing. Any Focus value other than DATE
    /// or TIME selects txtQuan. If FindName finds no TextBox with that name, focus is left alone.
    /// </summary>
    public void Loaded(object view)
    {
        if (view is not IntDateTimeView v)
            return;
        string controlName = "txtQuan";
        switch (Focus)
        {
            case IntDateTimeFocus.DATE:
                controlName = "txtDate";
                break;

            case IntDateTimeFocus.TIME:
                controlName = "txtTime";
                break;
        }

        if (v.FindName(controlName) is TextBox txt)
        {
            txt.Focus();
            // Selecting all means typing replaces the prefilled value, such as the default 1,
            // instead of appending to it.
            txt.SelectAll();
        }
    }
    public DateTime date
    {
        get
        {
            return qd.date;
        }

        set
        {
            qd.date = value;
        }
    }
    public string DateLabel
    {
        get
        {
            return _dateLabel;
        }

        set
        {
            Set(ref _dateLabel, value, "DateLabel");
        }
    }
    public Visibility DateVisibility
    {
        get
        {
            return _dateVisibility;
        }

        set
        {
            Set(ref _dateVisibility, value, "DateVisibility");
        }
    }
    public string IntLabel
    {
        get
        {
            return _intLabel;
        }

        set
        {
            Set(ref _intLabel, value, "IntLabel");
        }
    }
    public Visibility IntVisibility
    {
        get
        {
            return _intVisibility;
        }

        set
        {
            Set(ref _intVisibility, value, "IntVisibility");
        }
    }
    public decimal quan
    {
        get
        {
            return qd.quan;
        }

        set
        {
            qd.quan = value;
        }
    }
    public string Question
    {
        get
        {
            return _question;
        }

        set
        {
            Set(ref _question, value, "Question");
        }
    }
    /// <summary>
    /// The getter reads DateVisibility, so if DateVisibility is set to Hidden, ShowDate reports
    /// false. False maps to Collapsed, which also frees the control's layout space. ShowInt and
    /// ShowTime behave the same way.
    /// </summary>
    public bool ShowDate
    {
        get
        {
            return DateVisibility == Visibility.Visible;
        }

        set
        {
            if (value == false)
            {
                DateVisibility = Visibility.Collapsed;
            }
            else
            {
                DateVisibility = Visibility.Visible;
            }
        }
    }
    public bool ShowInt
    {
        get
        {
            return IntVisibility == Visibility.Visible;
        }

        set
        {
            if (value == false)
            {
                IntVisibility = Visibility.Collapsed;
            }
            else
            {
                IntVisibility = Visibility.Visible;
            }
        }
    }
    public bool ShowTime
    {
        get
        {
            return TimeVisibility == Visibility.Visible;
        }

        set
        {
            if (value == false)
            {
                TimeVisibility = Visibility.Collapsed;
            }
            else
            {
                TimeVisibility = Visibility.Visible;
            }
        }
    }
    /// <summary>
    /// A plain field with no change notice. It only has an effect if set before Loaded runs.
    /// </summary>
    public IntDateTimeFocus Focus
    {
        get
        {
            return focus;
        }
        set
        {
            focus = value;
        }
    }
    /// <summary>
    /// Stored in the record's time field, separate from date.
    /// </summary>
    public DateTime time
    {
        get
        {
            return qd.time;
        }

        set
        {
            qd.time = value;
        }
    }
    public string TimeLabel
    {
        get
        {
            return _timeLabel;
        }

        set
        {
            Set(ref _timeLabel, value, "TimeLabel");
            _timeLabel = value;
            RaisePropertyChanged("TimeLabel");
        }
    }
    /// <summary>
    /// ShowTime writes through this setter, which raises a notice on every assignment.
    /// </summary>
    public Visibility TimeVisibility
    {
        get
        {
            return _timeVisibility;
        }

        set
        {
            _timeVisibility = value;
            RaisePropertyChanged("TimeVisibility");
        }
    }
    public string Title
    {
        get
        {
            return _title;
        }

        set
        {
            _title = value;
            RaisePropertyChanged("Title");
        }
    }
}
