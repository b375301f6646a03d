/*
 * Two editors for the time-of-day part of a DateTime value. Each switches between an edit element
 * and a cached TextBlock view that shows the bound value through DefaultTimeConverter.
 * TimeBoxControl edits in a plain TextBox and writes back only when editing ends and the text has
 * changed; it keeps the date and replaces hours, minutes and seconds. TimeEditControl uses a
 * DevExpress DateEdit with a time mask and a time-picker popup, bound straight to the value. Both
 * show the watermark when the value is DateTime.MinValue.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Editors;
using Calteto.Repository;

namespace Calteto.UI.Tools
{
    public class TimeBoxControl : EditControl
    {
        private System.Windows.Controls.TextBox editElement;
        private TextBlock viewElement;
        /// <summary>
        /// Text shown when editing began; OnEditEnded compares against it to tell whether the user
        /// changed anything.
        /// </summary>
        private string originalText;

        protected override FrameworkElement GetEditElement()
        {
            System.Windows.Controls.TextBox tb = new System.Windows.Controls.TextBox();
            // Reset for each edit session and left null when Value is not a DateTime. A new
            // TextBox holds an empty string, so OnEditEnded then sees a change and goes on to
            // SetTime.
            this.originalText = null;
            tb.DataContext = this.DataContext;
            tb.TextAlignment = this.TextAlignment;
            tb.FontSize = this.FontSize;
            var val = this.Value;
            if (val is DateTime)
            {
                DateTime dt = (DateTime)val;
                // ToShortTimeString uses the current culture's short pattern, which drops seconds;
                // e.g. 14:30:45 shows as 14:30 in a 24-hour culture.
                tb.Text = dt.ToShortTimeString();
                this.originalText = tb.Text;
            }
            this.editElement = tb;
            return tb;
        }

        private DateTime ConvertBack(string text)
        {
            NullableTimeConverter converter = new NullableTimeConverter();
            DateTime? dt = converter.ConvertBack(text, typeof(DateTime), null, null) as DateTime?;
            if (dt.HasValue)
            {
                return dt.Value;
            }
            // Text the converter cannot turn into a time falls back to MinValue, whose time is
            // 00:00:00, so SetTime puts midnight on the existing date.
            return DateTime.MinValue;
        }

        private void SetTime(DateTime time)
        {
            var val = this.Value;
            if (val is DateTime)
            {
                DateTime dt = (DateTime)val;
                // Value is written only when the hour, minute or second differs. The new DateTime
                // keeps year, month and day from the current value and drops any milliseconds.
                if (dt.Hour != time.Hour || dt.Minute != time.Minute || dt.Second != time.Second)
                {
                    this.Value = new DateTime(dt.Year, dt.Month, dt.Day, time.Hour, time.Minute, time.Second);
                }
            }
            else
            {
                // With no current DateTime there is no date to attach the time to, so the value is
                // cleared and the typed time is not kept.
                this.Value = null;
            }
        }

        protected override void OnEditEnded()
        {
            // Relies on GetEditElement having run, since editElement is set only there.
            if (this.editElement.Text != this.originalText)
            {
                DateTime t = this.ConvertBack(this.editElement.Text);
                this.SetTime(t);
            }
            base.OnEditEnded();
        }

        protected override FrameworkElement GetViewElement()
        {
            if (this.editElement != null)
            {
                // Pushes any pending binding value of the edit element to its source before the
                // view is shown.
                this.editElement.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty)?.UpdateSource();
            }
            // The view TextBlock is built once and reused; its text follows a copy of
            // ValueBinding, so it updates when the value changes.
            if (this.viewElement == null)
            {
                TextBlock tb = new TextBlock();
                tb.DataContext = this.DataContext;
                tb.TextAlignment = this.TextAlignment;
                tb.FontSize = this.FontSize;
                Binding b = BindingFunctions.CloneBinding(this.ValueBinding);
                b.Converter = new DefaultTimeConverter();
                tb.SetBinding(TextBlock.TextProperty, b);
                this.viewElement = tb;
            }
            return this.viewElement;
        }

        protected override void UpdateWatermarkVisibility()
        {
            // Falls back to GetValue() when Value is null, and treats MinValue as empty, the same
            // value ConvertBack returns for unreadable text.
            var val = this.Value ?? this.GetValue();
            if (val is DateTime)
            {
                DateTime dt = (DateTime)val;
                if (dt == DateTime.MinValue)
                {
                    this.WatermarkVisibility = Visibility.Visible;
                }
                else
                {
                    this.WatermarkVisibility = Visibility.Hidden;
                }
            }
            else
            {
                base.UpdateWatermarkVisibility();
            }
        }
    }

    public class TimeEditControl : EditControl
    {
        private DateEdit editElement;
        private TextBlock viewElement;

        protected override FrameworkElement GetEditElement()
        {
            DateEdit tb = new DateEdit();
            tb.DataContext = this.DataContext;
            tb.MaskType = MaskType.DateTime;
            // Standard format "t" is the short time pattern, used here both as the input mask and
            // as the display format.
            tb.Mask = "t";
            tb.MaskUseAsDisplayFormat = true;
            tb.FocusPopupOnOpen = false;
            tb.StyleSettings = new DateEditTimePickerStyleSettings();
            Binding b = BindingFunctions.CloneBinding(this.ValueBinding);
            // PropertyChanged makes each change in the editor write straight to the source instead
            // of waiting for focus to leave.
            b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            tb.SetBinding(DateEdit.EditValueProperty, b);
            // Kept in the inherited _editBinding field.
            this._editBinding = tb.GetBindingExpression(DateEdit.EditValueProperty);
            this.editElement = tb;
            // Opens the picker as soon as the editor is loaded, so entering edit mode shows the
            // time picker at once.
            tb.Loaded += (_, _) => { tb.ShowPopup(); };
            return tb;
        }

        protected override FrameworkElement GetViewElement()
        {
            if (this.editElement != null)
            {
                this.editElement.GetBindingExpression(DateEdit.EditValueProperty)?.UpdateSource();
            }
            if (this.viewElement == null)
            {
                TextBlock tb = new TextBlock();
                tb.DataContext = this.DataContext;
                tb.TextAlignment = this.TextAlignment;
                Binding b = BindingFunctions.CloneBinding(this.ValueBinding);
                b.Converter = new DefaultTimeConverter();
                tb.SetBinding(TextBlock.TextProperty, b);
                this.viewElement = tb;
            }
            return this.viewElement;
        }

        protected override void UpdateWatermarkVisibility()
        {
            // Same MinValue-as-empty rule as TimeBoxControl, with GetValue() used when Value is
            // null.
            var val = this.Value ?? this.GetValue();
            if (val is DateTime)
            {
                DateTime dt = (DateTime)val;
                if (dt == DateTime.MinValue)
                {
                    this.WatermarkVisibility = Visibility.Visible;
                }
                else
                {
                    this.WatermarkVisibility = Visibility.Hidden;
                }
            }
            else
            {
                base.UpdateWatermarkVisibility();
            }
        }
    }
}
