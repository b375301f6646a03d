// Stand-in for DevExpress.Xpf.Editors.DateEdit, MaskType and DateEditTimePickerStyleSettings (DevExpress WPF
// editors): a date (or time) text box with a calendar (or time list) drop-down.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DevExpress.Xpf.Editors
{
    public enum MaskType
    {
        None,
        Simple,
        Regular,
        RegEx,
        Numeric,
        DateTime,
        DateTimeAdvancingCaret,
        TimeSpan
    }

    public class BaseEditStyleSettings
    {
    }

    public class DateEditStyleSettings : BaseEditStyleSettings
    {
    }

    /// <summary>The drop-down lists the times of day instead of a calendar.</summary>
    public class DateEditTimePickerStyleSettings : DateEditStyleSettings
    {
    }

    public class DateEdit : PopupBaseEdit
    {
        bool syncing;

        public DateEdit()
        {
            textBox.LostKeyboardFocus += (_, _) => ParseText();
        }

        /// <summary>
        /// MaskType is stored but never read, so typed text is not masked, unlike DevExpress, where
        /// the mask restricts what can be entered.
        /// </summary>
        public MaskType MaskType { get; set; }
        public string Mask { get; set; } = "d";
        public bool MaskUseAsDisplayFormat { get; set; }
        public bool FocusPopupOnOpen { get; set; } = true;
        public BaseEditStyleSettings StyleSettings { get; set; }

        public DateTime? DateTime => EditValue as DateTime?;

        protected override void OnIsPopupOpenChanged(bool isOpen)
        {
            if (isOpen)
                PopupContent = StyleSettings is DateEditTimePickerStyleSettings ? TimeList() : Calendar();
            base.OnIsPopupOpenChanged(isOpen);
        }

        UIElement Calendar()
        {
            var calendar = new System.Windows.Controls.Calendar { SelectedDate = DateTime, DisplayDate = DateTime ?? System.DateTime.Today };
            calendar.SelectedDatesChanged += (_, _) =>
            {
                if (calendar.SelectedDate is System.DateTime d)
                {
                    // The time of day already held is kept.
                    EditValue = d.Date + (DateTime?.TimeOfDay ?? TimeSpan.Zero);
                    ClosePopup();
                }
            };
            if (FocusPopupOnOpen)
                calendar.Loaded += (_, _) => calendar.Focus();
            return calendar;
        }

        UIElement TimeList()
        {
            var day = (DateTime ?? System.DateTime.Today).Date;
            var list = new ListBox { MaxHeight = 300 };
            for (var t = TimeSpan.Zero; t < TimeSpan.FromDays(1); t += TimeSpan.FromMinutes(15))
                list.Items.Add(new ListBoxItem { Content = (day + t).ToString("t", CultureInfo.CurrentCulture), Tag = day + t });
            list.SelectionChanged += (_, _) =>
            {
                if (list.SelectedItem is ListBoxItem item)
                {
                    EditValue = item.Tag;
                    ClosePopup();
                }
            };
            return list;
        }

        protected override void OnEditValueChanged(object oldValue, object newValue)
        {
            if (!syncing)
            {
                syncing = true;
                ShowValue();
                syncing = false;
            }
            base.OnEditValueChanged(oldValue, newValue);
        }

        /// <summary>
        /// Typed text is read back on Enter and when focus leaves; a time-only mask keeps the date held.
        /// </summary>
        void ParseText()
        {
            if (syncing)
                return;
            syncing = true;
            if (string.IsNullOrWhiteSpace(Text))
                EditValue = null;
            else if (System.DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.None, out var d))
                EditValue = Mask == "t" || Mask == "T" ? (DateTime ?? System.DateTime.Today).Date + d.TimeOfDay : d;
            ShowValue();
            syncing = false;
        }

        void ShowValue() =>
            Text = EditValue is System.DateTime d ? d.ToString(MaskUseAsDisplayFormat ? Mask : "d", CultureInfo.CurrentCulture) : "";

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                ParseText();
            base.OnPreviewKeyDown(e);
        }
    }
}
