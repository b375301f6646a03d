/*
 * A WPF user control that edits a nullable DateTime through a text box and a popup calendar. Typed
 * text is parsed by NullableTimeConverter, and only its hour and minute are merged into DateValue
 * through SetTime; a calendar pick merges only the day through SetDate and keeps the held time.
 * Each DateValue change goes through the static callback, which rewrites the text, syncs the
 * calendar selection and raises PropertyChanged. TextUpdateable is cleared while the text box has
 * focus so typing is not overwritten, and set again when focus leaves. The popup opens below the
 * text, or above it when the window has no room below.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Application = System.Windows.Application;

namespace Calteto.UI.Tools
{
    public partial class DateTimeBox : UserControl
    {
        /// <summary>
        /// Registered with no default value, so it starts as null; every change is routed through
        /// DateValuePropertyChanged.
        /// </summary>
        public static readonly DependencyProperty DateValueProperty = DependencyProperty.Register("DateValue", typeof(DateTime?), typeof(DateTimeBox), new PropertyMetadata(DateValuePropertyChanged));

        /// <summary>
        /// Recomputed on each PositionPopup call, which only ever assigns Top or Bottom.
        /// </summary>
        private Direction _placement;
        /// <summary>
        /// Read only by UpdateText(DateTime?) to choose between the full date format and the short
        /// time format.
        /// </summary>
        private bool _showFullDate;

        /// <summary>
        /// Filled on the first read of HighestParent and reused after that.
        /// </summary>
        private DependencyObject _highestParent;

        public DateTimeBox()
        {
            InitializeComponent();

            text.TextChanged += text_TextChanged;

            text.KeyDown += text_KeyDown;
            text.GotFocus += text_GotFocus;
            text.LostFocus += text_LostFocus;

            calendar.SelectedDatesChanged += calendar_SelectionChanged;
            calendar.GotFocus += calendar_GotFocus;
            calendar.LostFocus += calendar_LostFocus;
            calendar.SizeChanged += calendar_SizeChanged;
        }

        /// <summary>
        /// Raised from DateValuePropertyChanged with the same sender and event args that the
        /// dependency property passes in.
        /// </summary>
        public event PropertyChangedCallback? PropertyChanged;

        public DateTime? DateValue
        {
            get { return (DateTime?)GetValue(DateValueProperty); }
            set { SetValue(DateValueProperty, value); }
        }

        public bool ShowFullDate
        {
            get { return _showFullDate; }
            set { _showFullDate = value; }
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            ShowPopup();
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            //If the highest/top parent (usually a window) has focus, try to find the parent textbox with focus.
            var lowerChildFocused = System.Windows.Input.FocusManager.GetFocusedElement(HighestParent) as DependencyObject;
            //If the parent textbox has focus, don't close this current textbox because the user is just clicking somewhere in the parent textbox control.
            if (lowerChildFocused != null && this.IsAncestorOf(lowerChildFocused))
                return;

            // Close the popup window:
            popup.IsOpen = false;
            // Must come before UpdateText, because UpdateText(DateTime?) writes nothing while the
            // flag is false.
            TextUpdateable = true;
            UpdateText();

            base.OnLostFocus(e);
        }

        private DependencyObject HighestParent
        {
            get
            {
                if (_highestParent == null)
                    _highestParent = this.GetHighestParent();

                return _highestParent;
            }
        }

        private static void DateValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DateTimeBox ctrl = d as DateTimeBox;

            if (ctrl != null)
            {
                var newValue = e.NewValue as DateTime?;

                // While the text box has focus, TextUpdateable is false, so this leaves the text
                // the user is typing untouched.
                ctrl.UpdateText(newValue);

                // Setting the calendar fires calendar_SelectionChanged, which calls SetDate; the
                // equality check, and SetDate's early return for the same day, stop that from
                // looping.
                if (ctrl.calendar.SelectedDate != newValue)
                    ctrl.calendar.SelectedDate = newValue;

                //  We don't ordinarily set this property from within this control, but we never know when someone may.
                if (ctrl.PropertyChanged != null)
                    ctrl.PropertyChanged(d, e);
            }
        }

        /// <summary>
        /// Toggles the popup; when closing it, focus goes back to the text box.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (popup.IsOpen)
            {
                popup.IsOpen = false;
                text.Focus();
            }
            else
                ShowPopup();
        }

        private void calendar_GotFocus(object sender, RoutedEventArgs e)
        {
            ShowPopup();
        }

        private void calendar_LostFocus(object sender, RoutedEventArgs e)
        {
            // If the focus manager still reports a focused element for this control, the popup
            // stays open.
            var test = FocusManager.GetFocusedElement(this) as FrameworkElement;

            if (test != null)
                return;

            popup.IsOpen = false;
            TextUpdateable = true;
            UpdateText();
        }

        private void calendar_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Takes the first added DateTime; when the selection is only cleared, nothing is added
            // and date is null.
            var date = e.AddedItems.OfType<DateTime?>().FirstOrDefault();

            // Ignores both null and default(DateTime), so clearing the calendar never sets
            // DateValue to null.
            if (date != null && date != default(DateTime))
                SetDate(date);

            // Close the popup window:
            popup.IsOpen = false;
        }

        private void calendar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            PositionPopup();
        }

        /// <summary>
        /// Ignores TextUpdateable and _showFullDate, so the text being edited always holds just the
        /// short time.
        /// </summary>
        private void ForceUpdateText()
        {
            if (DateValue != null)
                text.Text = DateValue.Value.ToShortTimeString();
            else
                text.Text = "";
        }

        private void PositionPopup()
        {
            //  First, find the main window.
            var window = VisualTreeEX.FindVisualParent<Window>(text);

            if (window == null)
                return;

            //  Now set the popup position.
            var trans = text.TransformToVisual(window);
            double verticalOffset = 0;

            System.Windows.Point p = trans.Transform(new System.Windows.Point(0, 0));

            _placement = Direction.Bottom;

            // Example: with a window height of 600, the text at Y 500 and a text height of 25, the
            // room below is 75. A 170-high calendar does not fit, so the placement becomes Top and
            // the offset is -(170 + 25) = -195.
            if (window.ActualHeight - (p.Y + text.ActualHeight) < calendar.ActualHeight)
                _placement = Direction.Top;

            switch (_placement)
            {
                case Direction.Top:
                    verticalOffset = -(calendar.ActualHeight + text.ActualHeight);
                    break;

                case Direction.Bottom:
                    verticalOffset = 0;
                    break;

                case Direction.Left:
                case Direction.Right:
                    break;

                default:
                    throw new InvalidOperationException("Placement of popup not defined.");
            }

            popup.VerticalOffset = verticalOffset;
        }

        /// <summary>
        /// Keeps the held time and replaces only the day. If DateValue is null, the time comes from
        /// DateTime.Today, which is midnight.
        /// </summary>
        private void SetDate(DateTime? value)
        {
            if (value != null)
            {
                var newTime = (DateTime)value;
                var currTime = DateValue ?? DateTime.Today;

                // The same day returns early, so no change event is raised.
                if (DateValue != null && currTime.Year == newTime.Year && currTime.Month == newTime.Month && currTime.Day == newTime.Day)
                    return;

                DateValue = new DateTime(newTime.Year, newTime.Month, newTime.Day, currTime.Hour, currTime.Minute, currTime.Second);
            }
            else
                DateValue = null;
        }

        private void SetTime(DateTime? value)
        {
            if (value != null)
            {
                var newTime = (DateTime)value;
                var currTime = DateValue ?? DateTime.Now;

                // Parsed text has no seconds, so the same hour and minute keep the held seconds.
                if (DateValue != null && currTime.Hour == newTime.Hour && currTime.Minute == newTime.Minute)
                    return;

                // When DateValue is null, the date comes from DateTime.Now. Otherwise the day is
                // kept and the seconds come from the parsed value.
                DateValue = new DateTime(currTime.Year, currTime.Month, currTime.Day, newTime.Hour, newTime.Minute, newTime.Second);
            }
            else
                DateValue = null;
        }

        /// <summary>
        /// Any exception from positioning or opening is swallowed, including the
        /// InvalidOperationException thrown by PositionPopup, so focus handlers never fail because
        /// of it.
        /// </summary>
        private void ShowPopup()
        {
            try
            {
                PositionPopup();
                popup.IsOpen = true;
            }
            catch { }
        }

        private void text_GotFocus(object sender, RoutedEventArgs e)
        {
            // Freezes automatic text updates while the user types, then shows the bare time for
            // editing.
            TextUpdateable = false;
            ForceUpdateText();
        }

        private void text_KeyDown(object sender, KeyEventArgs e)
        {
            // The value is already set by text_TextChanged, so Enter only rewrites the text. While
            // the text box has focus, TextUpdateable is false, so nothing changes.
            if (e.Key == Key.Enter)
                UpdateText();
        }

        private void text_LostFocus(object sender, RoutedEventArgs e)
        {
            // IsFocused is the UserControl's own focus state, not the text box's.
            if (!IsFocused)
            {
                TextUpdateable = true;
                UpdateText();
            }
        }

        private void text_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowPopup();
        }

        /// <summary>
        /// Runs on every edit. Text that does not convert to a DateTime leaves DateValue as it is.
        /// </summary>
        private void text_TextChanged(object sender, TextChangedEventArgs e)
        {
            NullableTimeConverter conv = new NullableTimeConverter();
            var timeVal = conv.ConvertBack(text.Text, typeof(DateTime), null, null!) as DateTime?;
            if (timeVal != null)
                SetTime(timeVal);
        }

        private void UpdateText()
        {
            // With a null DateValue the text is not cleared, so whatever was typed stays visible.
            if (DateValue != null)
                UpdateText(DateValue.Value);
        }

        private void UpdateText(DateTime? date)
        {
            if (TextUpdateable)
            {
                if (date == null)
                    text.Text = string.Empty;
                else
                    if (_showFullDate)
                        text.Text = date.Value.ToString("M/d/yyy h:mm tt");
                    else
                        text.Text = date.Value.ToShortTimeString();
            }
        }

        /// <summary>
        /// False from text_GotFocus until focus leaves; while it is false, programmatic and
        /// focus-driven text rewrites are skipped.
        /// </summary>
        private bool TextUpdateable = true;
    }
}
