/*
 * Edits a DateRange through three template parts found by name: a calendar, a list of range types
 * and a clear button. Date is the shared state: when it is replaced, and when the control loads or
 * gets its template, the picker subscribes to that instance's PropertyChanged, redraws the
 * calendar selection and selects the matching type. Calendar selections flow the other way through
 * ApplyCalendarDates into Start and End. The UpdateDates, CalendarSelectionChanged and
 * _syncingType flags stop each direction from echoing back into the other. Pressing Enter in the
 * calendar commits the binding and closes the dropdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using Cards.Documents;
using Calteto.Tools;
using Calteto.UI.Tools;

namespace DorriRio.Controls;

/// <summary>
/// A date-range picker that edits a <see cref="DateRange"/> value object.
/// <list type="bullet">
///   <item><description><see cref="Calendar"/> — one selected date sets the start (or the end when the
///     range is an end date), several set an inclusive start–end span; an empty selection clears both ends.</description></item>
///   <item><description><see cref="DateTypeList"/> — switches the active <see cref="DateRange.Type"/>
///     of the value.</description></item>
/// </list>
/// </summary>
public class RangeDatePicker : Control
{
    /// <summary>
    /// True from an Enter key down until its key up; while set, calendar selection changes are not
    /// written into Date.
    /// </summary>
    bool _enterDown;
    /// <summary>
    /// True while the type list and Date.Type are being synced, so the list's change handler
    /// ignores the echo.
    /// </summary>
    bool _syncingType;
    /// <summary>
    /// The one DateRange whose PropertyChanged is currently subscribed; HookDate replaces it.
    /// </summary>
    DateRange _hookedDate;

    public static readonly DependencyProperty IsOpenProperty =
        DependencyProperty.Register("IsOpen", typeof(bool), typeof(RangeDatePicker),
            new PropertyMetadata(false, IsOpenChanged));
    
    /// <summary>
    /// The callback maps Single to SingleDate and every other mode to MultipleRange, and only when
    /// the calendar part exists.
    /// </summary>
    public static readonly DependencyProperty CalendarSelectionModeProperty =
        DependencyProperty.Register("CalendarSelectionMode", typeof(SelectionMode), typeof(RangeDatePicker),
            new PropertyMetadata(SelectionMode.Extended, SelectionModeChanged));

    public static readonly DependencyProperty DateTypeVisibilityProperty =
        DependencyProperty.Register("DateTypeVisibility", typeof(Visibility), typeof(RangeDatePicker),
            new PropertyMetadata(Visibility.Visible, DateTypeVisibilityChanged));

    public static readonly DependencyProperty ClearButtonVisibilityProperty =
        DependencyProperty.Register("ClearButtonVisibility", typeof(Visibility), typeof(RangeDatePicker),
            new PropertyMetadata(Visibility.Visible));

    public static readonly DependencyProperty DateProperty =
        DependencyProperty.Register("Date", typeof(DateRange), typeof(RangeDatePicker),
            new PropertyMetadata(new DateRange(), DateChanged));

    static RangeDatePicker()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(RangeDatePicker),
            new FrameworkPropertyMetadata(typeof(RangeDatePicker)));
    }

    public RangeDatePicker()
    {
        // Each picker gets its own DateRange, so edits never reach the shared default instance.
        SetCurrentValue(DateProperty, new DateRange());
        Loaded += Picker_Loaded;
        // Unloaded drops the subscription, so a DateRange that outlives the picker no longer calls
        // into it; Loaded restores it and redraws.
        Unloaded += Picker_Unloaded;
    }

    void Picker_Loaded(object sender, RoutedEventArgs e)
    {
        HookDate(Date);
        UpdateSelectedDates(Date);
        SyncTypeList();
    }

    void Picker_Unloaded(object sender, RoutedEventArgs e)
    {
        HookDate(null);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Without a DateCalendar part, nothing is wired, including the clear button and the type
        // list.
        if (DateCalendar == null)
            return;

        DateCalendar.SelectedDatesChanged += RadCalendar_OnSelectionChanged;
        DateCalendar.KeyUp += CalendarKeyUp;
        DateCalendar.KeyDown += CalendarKeyDown;
        DateCalendar.PreviewKeyDown += PreviewCalendarKeyDown;
        ClearButton?.Click += ClearButtonClicked;
        
        // The list gets its items before SyncTypeList sets EditValue on it.
        InitSelection();
        HookDate(Date);
        SyncTypeList();
    }

    /// <summary>
    /// When set, the picker opens its dropdown as soon as it gains focus.
    /// </summary>
    public bool OpenOnFocus { get; set; }

    protected override void OnGotFocus(RoutedEventArgs e)
    {
        base.OnGotFocus(e);
        if (OpenOnFocus)
            IsOpen = true;
    }

    /// <summary>
    /// The preview runs before the calendar handles Enter, so any selection change that Enter
    /// causes is skipped in RadCalendar_OnSelectionChanged.
    /// </summary>
    void PreviewCalendarKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
            _enterDown = true;
    }

    void CalendarKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter)
            return;
        
        _enterDown = true;
        // Commits Date to the binding source on Enter; the flag stays set until key up.
        GetBindingExpression(DateProperty)?.UpdateSource();
    }

    void CalendarKeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter)
            return;
        
        _enterDown = false;
        // The dropdown closes on key up, after the commit on key down.
        IsOpen = false;
    }

    void ClearButtonClicked(object sender, RoutedEventArgs e)
    {
        Date?.Clear();
        // If the calendar still has dates, clearing it raises a selection change with zero dates,
        // which sets Start and End to null.
        DateCalendar?.SelectedDates?.Clear();
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
        base.OnKeyUp(e);    
    }

    /// <summary>
    /// Template parts are looked up on every access and are null when the template lacks them.
    /// </summary>
    Button ClearButton =>
        GetTemplateChild("ClearButton") as Button;

    ListBoxEdit DateTypeList =>
        GetTemplateChild("DateTypeList") as ListBoxEdit;

    void InitSelection()
    {
        if (DateTypeList == null)
            return;

        // Unsubscribing first leaves a single handler after repeated template applications.
        DateTypeList.EditValueChanged -= DateTypeList_EditValueChanged;
        DateTypeOptions.Configure(DateTypeList);
        DateTypeList.EditValueChanged += DateTypeList_EditValueChanged;
    }

    void DateTypeList_EditValueChanged(object sender, EditValueChangedEventArgs e)
    {
        // Ignores changes made by SyncTypeList and any value that is not a DateRangeType, such as
        // null.
        if (_syncingType || !(e.NewValue is DateRangeType type))
            return;

        _syncingType = true;
        try
        {
            // Assigning a new instance runs DateChanged, which hooks it before SetMode changes it.
            if (Date == null)
                Date = new DateRange();
            
            Date.SetMode(type);
            
            // Redraws the calendar for the new mode while the guard is still set.
            UpdateSelectedDates(Date);
        }
        finally
        {
            _syncingType = false;
        }
    }

    void SyncTypeList()
    {
        if (DateTypeList == null)
            return;

        // A null Date gives a null mode, which clears the list selection.
        var mode = Date?.Type;
        // Returning early when the list already matches avoids raising EditValueChanged at all.
        if (Equals(DateTypeList.EditValue, mode))
            return;

        _syncingType = true;
        try
        {
            DateTypeList.EditValue = mode;
        }
        finally
        {
            _syncingType = false;
        }
    }

    void HookDate(DateRange date)
    {
        // Calling again with the same instance does nothing, so the handler is never attached
        // twice.
        if (ReferenceEquals(_hookedDate, date))
            return;
        
        if (_hookedDate != null)
            _hookedDate.PropertyChanged -= Date_PropertyChanged;

        _hookedDate = date;

        if (_hookedDate != null)
            _hookedDate.PropertyChanged += Date_PropertyChanged;
    }

    void Date_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Type changes reach the type list; Start and End changes made on the instance are drawn
        // on the calendar (UpdateSelectedDates skips those made by the calendar itself).
        if (e.PropertyName == nameof(DateRange.Type))
            SyncTypeList();
        else if (e.PropertyName == nameof(DateRange.Start) || e.PropertyName == nameof(DateRange.End))
            UpdateSelectedDates(Date);
    }

    public bool IsOpen
    {
        get => (bool)GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    static void IsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only forwards the new state to OpenChanged subscribers.
        if (d is RangeDatePicker picker)
            picker.OpenChanged?.Invoke((bool)e.NewValue);
    }

    /// <summary>
    /// Raised when the dropdown opens or closes.
    /// </summary>
    public event Action<bool> OpenChanged;

    public SelectionMode CalendarSelectionMode
    {
        get => (SelectionMode)GetValue(CalendarSelectionModeProperty);
        set => SetValue(CalendarSelectionModeProperty, value);
    }

    static void SelectionModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (!(d is RangeDatePicker picker) || !(e.NewValue is SelectionMode mode))
            return;

        if (picker.DateCalendar != null)
            picker.DateCalendar.SelectionMode = mode == SelectionMode.Single ? System.Windows.Controls.CalendarSelectionMode.SingleDate : System.Windows.Controls.CalendarSelectionMode.MultipleRange;
    }

    public Visibility DateTypeVisibility
    {
        get => (Visibility)GetValue(DateTypeVisibilityProperty);
        set => SetValue(DateTypeVisibilityProperty, value);
    }

    static void DateTypeVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is RangeDatePicker picker && e.NewValue is Visibility v && picker.DateTypeList != null)
            picker.DateTypeList.Visibility = v;
    }

    public Visibility ClearButtonVisibility
    {
        get => (Visibility)GetValue(ClearButtonVisibilityProperty);
        set => SetValue(ClearButtonVisibilityProperty, value);
    }

    public DateRange Date
    {
        get => (DateRange)GetValue(DateProperty);
        set => SetValue(DateProperty, value);
    }

    Calendar DateCalendar =>
        GetTemplateChild("DateCalendar") as Calendar;

    DropDownButton DropdownButton =>
        GetTemplateChild("DropdownButton") as DropDownButton;

    /// <summary>
    /// Walks up from the focused element through VisualTreeEX.GetParent until it meets this picker
    /// or one of its parts; null focus returns false.
    /// </summary>
    public bool ContainsPopupFocus(IInputElement focus)
    {
        var parent = focus as DependencyObject;
        while (parent != null)
        {
            if (parent == this || parent == DateCalendar || parent == DateTypeList || parent == DropdownButton)
                return true;

            parent = VisualTreeEX.GetParent(parent);
        }

        return false;
    }

    static void DateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is RangeDatePicker picker)
        {
            // A replaced instance is hooked first, so later edits on it are seen, then the
            // calendar and type list are redrawn.
            picker.HookDate(picker.Date);
            picker.UpdateSelectedDates(picker.Date);
            picker.SyncTypeList();
        }
    }

    /// <summary>
    /// Mirrors Date onto the calendar. UpdateDates stays true meanwhile, so the resulting selection
    /// events are not written back, and nothing is drawn before load or while a calendar change is
    /// being applied.
    /// </summary>
    void UpdateSelectedDates(DateRange date)
    {
        var calendar = DateCalendar;
        if (calendar == null)
            return;
        
        UpdateDates = true;
        if (IsLoaded && !CalendarSelectionChanged)
        {
            if (date == null || !date.HasValue)
            {
                calendar.SelectedDates.Clear();
                calendar.SelectedDate = null;
            }
            else if (date.OnlyStart)
            {
                calendar.SelectedDates.Clear();
                calendar.SelectedDate = date.Start;
            }
            else if (date.OnlyEnd)
            {
                calendar.SelectedDates.Clear();
                calendar.SelectedDate = date.End;
            }
            else if (date.HasBoth)
            {
                // A single-date calendar cannot show both ends, so it shows Start.
                if (calendar.SelectionMode == System.Windows.Controls.CalendarSelectionMode.SingleDate)
                {
                    calendar.SelectedDates.Clear();
                    calendar.SelectedDate = date.Start;
                }
                else if (date.Start != null && date.End != null)
                {
                    // Only the two end dates are added, not the days between them.
                    calendar.SelectedDates.Clear();
                    calendar.SelectedDates.Add(date.Start.Value);
                    calendar.SelectedDates.Add(date.End.Value);
                }
            }
        }

        UpdateDates = false;
    }

    /// <summary>
    /// True while UpdateSelectedDates writes to the calendar.
    /// </summary>
    bool UpdateDates;
    /// <summary>
    /// True while a calendar selection change is being applied to Date, so Date_PropertyChanged
    /// does not redraw the calendar mid-change.
    /// </summary>
    bool CalendarSelectionChanged;

    void RadCalendar_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_enterDown)
            return;
        
        CalendarSelectionChanged = true;
        // Selection changes caused by UpdateSelectedDates still set the flag but write nothing.
        if (!UpdateDates)
        {
            if (Date == null)
                Date = new DateRange();
            
            if (sender is Calendar calendar)
            {
                // Sorting by day makes the first item the earliest and the last the latest
                // whatever the click order: picking day 10 and then day 4 gives Start day 4 and
                // End day 10.
                var dates = calendar.SelectedDates.OrderBy(d => d.Date).ToList();
                ApplyCalendarDates(dates);
            }
        }
        
        CalendarSelectionChanged = false;
    }

    /// <summary>
    /// Writes Calendar dates into <see cref="Date"/> — a single date is stored as <see cref="DateRange.Start"/>
    /// (or as <see cref="DateRange.End"/> when the range is an end date), two or more store an inclusive Start–End span.
    /// </summary>
    void ApplyCalendarDates(List<DateTime> dates)
    {
        if (Date == null)
            return;

        // An empty selection clears both ends.
        if (dates.Count == 0)
        {
            Date.Start = null;
            Date.End = null;
        }
        else if (dates.Count == 1 && Date.Type == DateRangeType.TO)
        {
            Date.Start = null;
            Date.End = dates[0];
        }
        else
        {
            // One date otherwise becomes Start with End null; days 4, 6 and 9 give Start day 4 and
            // End day 9, so the middle day is not stored.
            Date.Start = dates[0];
            Date.End = dates.Count > 1 ? dates[^1] : null;
        }
    }
}

/// <summary>
/// Binds a ListBoxEdit to four label and type pairs, shown as Label and valued by Type, so the
/// list's EditValue is a DateRangeType.
/// </summary>
internal static class DateTypeOptions
{
    public static void Configure(ListBoxEdit list)
    {
        list.DisplayMember = nameof(Option.Label);
        list.ValueMember = nameof(Option.Type);
        list.ItemsSource = Options;
    }

    /// <summary>
    /// One static array, in this order, is shared by every picker's list.
    /// </summary>
    static readonly Option[] Options =
    {
        new(DateRangeType.RANGE, "Range"),
        new(DateRangeType.TO, "To"),
        new(DateRangeType.FROM, "From"),
        new(DateRangeType.EXACT, "Exact"),
    };

    private sealed class Option
    {
        public Option(DateRangeType type, string label) { Type = type; Label = label; }

        public DateRangeType Type { get; }

        public string Label { get; }
    }
}
