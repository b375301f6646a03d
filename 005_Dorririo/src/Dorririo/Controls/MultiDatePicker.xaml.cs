/*
 * Shows a date or date range as text on a drop-down button and lets the user edit it through a
 * calendar and a range-type list, keeping both in step with a bound DateRange. Changes flow both
 * ways: calendar selections write Start and End into the model, and list choices call SetMode on
 * it. The model's PropertyChanged redraws the calendar, the button text and the list. Two flags,
 * _syncingType and _updateDates, mark updates the control makes itself so the echoed events are
 * ignored instead of looping. The model's PropertyChanged is unhooked when the control unloads or
 * Date is replaced.
 */
using Cards.Documents;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DorriRio.Controls
{
    /// <summary>
    /// Interaction logic for MultiDatePicker.xaml
    /// </summary>
    public partial class MultiDatePicker : UserControl
    {
        #region Fields
        /// <summary>
        /// True while the control writes the type list or the model's mode itself, so the list's
        /// change handler skips that echo.
        /// </summary>
        private bool _syncingType;
        /// <summary>
        /// The DateRange whose PropertyChanged is subscribed, kept apart from Date so the previous
        /// instance can still be unhooked after Date changes.
        /// </summary>
        private DateRange _hookedDate;
        #endregion

        #region Construction
        public MultiDatePicker()
        {
            InitializeComponent();
            // Each picker gets its own range; a shared default instance would link all pickers.
            SetCurrentValue(DateProperty, new DateRange());
            InitSelection();
            // The range is unhooked while the picker is unloaded, so a view model that outlives the
            // view does not keep it alive; it is hooked and redrawn again on load.
            Loaded += (s, e) => { HookDate(Date); UpdateSelectedDates(Date); SyncTypeList(); };
            Unloaded += (s, e) => HookDate(null);
        }

        private void InitSelection()
        {
            // The handler is detached while the options are configured, so a value set during
            // configuration does not reach the model.
            DateTypeList.EditValueChanged -= DateTypeList_EditValueChanged;
            DateTypeOptions.Configure(DateTypeList);
            DateTypeList.EditValueChanged += DateTypeList_EditValueChanged;

            // Watch the current model so userControl type changes like Exact d/f Range flow correctly.
            HookDate(Date);
            SyncTypeList();
        }

        private void DateTypeList_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            // Ignores values the control set itself and anything that is not a DateRangeType, such
            // as a cleared selection.
            if (_syncingType || e.NewValue is not DateRangeType Mode)
                return;

            _syncingType = true;
            try
            {
                // A null Date is replaced with a new range so a type choice always has a model to
                // apply to.
                Date ??= new DateRange();
                Date.SetMode(Mode);
                UpdateSelectedDates(Date);
            }
            finally
            {
                _syncingType = false;
            }
        }

        private void SyncTypeList()
        {
            if (DateTypeList == null)
                return;

            var expected = Date?.Type;
            if (Equals(DateTypeList.EditValue, expected))
                return;

            // Set so the EditValueChanged raised by this write does not call SetMode back on the
            // model.
            _syncingType = true;
            try
            {
                DateTypeList.EditValue = expected;
            }
            finally
            {
                _syncingType = false;
            }
        }

        private void HookDate(DateRange date)
        {
            // Hooking the same instance again would add a second PropertyChanged handler, so
            // identical references return early; passing null only unhooks.
            if (ReferenceEquals(_hookedDate, date))
                return;

            if (_hookedDate != null)
                _hookedDate.PropertyChanged -= Date_PropertyChanged;

            _hookedDate = date;

            if (_hookedDate != null)
                _hookedDate.PropertyChanged += Date_PropertyChanged;
        }

        private void Date_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Type changes reach the list; Start and End edits made outside the calendar are
            // drawn by UpdateSelectedDates.
            if (e.PropertyName == nameof(DateRange.Type))
                SyncTypeList();
            else if (!_updateDates && (e.PropertyName == nameof(DateRange.Start) || e.PropertyName == nameof(DateRange.End)))
                UpdateSelectedDates(Date);
        }
        #endregion

        #region CalendarSelectionMode

        public SelectionMode CalendarSelectionMode
        {
            get => (SelectionMode)GetValue(CalendarSelectionModeProperty);
            set => SetValue(CalendarSelectionModeProperty, value);
        }


        public static readonly DependencyProperty CalendarSelectionModeProperty =
            DependencyProperty.Register("CalendarSelectionMode", typeof(SelectionMode), typeof(MultiDatePicker), new PropertyMetadata(SelectionMode.Extended, SelectionModeChanged));

        private static void SelectionModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MultiDatePicker dateControl)
            {
                if (e.NewValue is SelectionMode newValue)
                {
                    // Single maps to SingleDate, and every other mode, the default Extended
                    // included, maps to MultipleRange.
                    dateControl.DateCalendar.SelectionMode = (newValue == SelectionMode.Single 
                        ? System.Windows.Controls.CalendarSelectionMode.SingleDate 
                        : System.Windows.Controls.CalendarSelectionMode.MultipleRange);
                }
            }
        }
        #endregion

        #region DateTypeVisibility
        public Visibility DateTypeVisibility
        {
            get => (Visibility)GetValue(DateTypeVisibilityProperty);
            set => SetValue(DateTypeVisibilityProperty, value);
        }


        public static readonly DependencyProperty DateTypeVisibilityProperty =
            DependencyProperty.Register("DateTypeVisibility", typeof(Visibility), typeof(MultiDatePicker), new PropertyMetadata(Visibility.Visible, DateTypeVisibilityChanged));

        private static void DateTypeVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MultiDatePicker dateControl)
            {
                if (e.NewValue is Visibility newValue)
                {
                    dateControl.DateTypeList.Visibility = newValue;
                }
            }
        }
        #endregion

        #region DateProperty

        public DateRange Date
        {
            get => (DateRange)GetValue(DateProperty);
            set => SetValue(DateProperty, value);
        }


        public static readonly DependencyProperty DateProperty =
            DependencyProperty.Register("Date", typeof(DateRange), typeof(MultiDatePicker), new PropertyMetadata(null, DateChanged));


        private static void DateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MultiDatePicker dateControl)
            {
                // A new Date instance is hooked, drawn and mirrored in the type list in the same
                // order the Loaded handler uses.
                dateControl.HookDate(dateControl.Date);
                dateControl.UpdateSelectedDates(dateControl.Date);
                dateControl.SyncTypeList();
            }
        }

        bool _updateDates = false;
        private void UpdateSelectedDates(DateRange? date)
        {
            if (DateCalendar == null)
                return;

            // Setting SelectedDate raises the calendar's SelectionChanged; the flag makes that
            // handler return early so drawing never writes back into the model.
            _updateDates = true;
            try
            {
                if (date == null || !date.HasValue)
                {
                    DateCalendar.SelectedDates.Clear();
                    DropdownButton.Content = $"";
                }
                else
                {
                    // A range with only one end selects that single date; the text uses the
                    // current culture's short date pattern.
                    if (date.OnlyStart)
                    {
                        DateCalendar.SelectedDate = date.Start;
                        DropdownButton.Content = $"{date.Start:d}";
                    }
                    else if (date.OnlyEnd)
                    {
                        DateCalendar.SelectedDate = date.End;
                        DropdownButton.Content = $"{date.End:d}";
                    }
                    else if (date.HasBoth)
                    {
                        // With both dates set, only the button text changes and the calendar
                        // selection is left as it is.
                        DropdownButton.Content = $"{date.Start:d} to {date.End:d}";
                    }
                }
            }
            finally
            {
                _updateDates = false;
            }
        }

        private void RadCalendar_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_updateDates)
                return;

            Date ??= new DateRange();
            // Set before writing Start and End so Date_PropertyChanged skips a redraw for each
            // property; a single redraw follows at the end.
            _updateDates = true;
            if (sender is System.Windows.Controls.Calendar calendar)
            {
                // Sorting makes the earliest and latest dates Start and End whatever order they
                // were clicked in; e.g. selecting the 3rd, 5th and 4th gives Start = 3rd and End =
                // 5th, and dates in between are not stored.
                var dates = calendar.SelectedDates.OrderBy(d => d.Date).ToList();
                if (dates.Count == 0)
                {
                    Date.Start = null;
                    Date.End = null;
                }
                else if (dates.Count == 1)
                {
                    // A single date in EXACT mode is kept in End with Start null; in any other
                    // mode it is kept in Start with End null.
                    if (Date.Type == DateRangeType.EXACT)
                    {
                        Date.Start = null;
                        Date.End = dates[0];
                    }
                    else
                    {
                        Date.Start = dates[0];
                        Date.End = null;
                    }
                }
                else
                {
                    Date.Start = dates[0];
                    Date.End = dates.Count > 1 ? dates[dates.Count - 1] : null;
                }
            }
            _updateDates = false;
            UpdateSelectedDates(Date);
        }

        #endregion
    }
}
