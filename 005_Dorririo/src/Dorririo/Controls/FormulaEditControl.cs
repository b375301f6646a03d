/*
 * Edits a Formula held in the control's own Formula property, using the control itself as the
 * data. In edit mode a TextBox binds two-way to Formula.EditText with explicit updates. In view
 * mode a TextBlock shows Formula.DisplayText through the control's Converter. Each change of
 * Formula asks for a watermark refresh.
 */
using Cards.Documents;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Calteto.Repository;
using Calteto.UI.Tools;

namespace DorriRio.Controls
{
    public class FormulaEditControl : EditControl
    {

        public static readonly DependencyProperty FormulaProperty = DependencyProperty.Register("Formula", typeof(Formula), typeof(FormulaEditControl),
            new PropertyMetadata(null, new PropertyChangedCallback(FormulaChanged)));
        public Formula Formula
        {
            get { return (Formula)GetValue(FormulaProperty); }
            set { SetValue(FormulaProperty, value); }
        }

        private static void FormulaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FormulaEditControl obj = d as FormulaEditControl;
            if (obj != null)
            {
                // Assigning a different Formula refreshes the watermark.
                obj.UpdateWatermarkVisibilityAsync();
            }
        }

        /// <summary>
        /// Hours formulas report their DisplayText, other formulas report their Value, and a
        /// missing formula gives null.
        /// </summary>
        protected override object GetValue()
        {
            if (Formula is HoursFormula hours)
                return hours.DisplayText;

            return Formula?.Value;
        }

        protected override FrameworkElement GetEditElement()
        {
            TextBox tb = new TextBox();
            // Starts about as wide as the control, less 10 and never below 0, e.g. an ActualWidth
            // of 120 gives 110 and an ActualWidth of 6 gives 0.
            tb.MinWidth = Math.Max(0, ActualWidth - 10);
            tb.DataContext = this;
            tb.AcceptsReturn = AcceptsReturn;
            tb.TextAlignment = TextAlignment;
            // When the text box grows past the control's overall width, the control's MinWidth
            // grows to match it.
            tb.SizeChanged += (s, e) =>
            {
                if (tb.OverallWidth() > this.OverallWidth())
                {
                    MinWidth = tb.OverallWidth();
                }
            };

            if (HasValues(BorderThickness))
                tb.BorderThickness = new Thickness(0);
            // With Explicit, typed text reaches Formula.EditText only when UpdateSource is called
            // on the expression kept in _editBinding.
            Binding binding = new Binding
            {
                Path = new PropertyPath("Formula.EditText"),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.Explicit
            };
            tb.SetBinding(TextBox.TextProperty, binding);
            _editBinding = tb.GetBindingExpression(TextBox.TextProperty);
            // Selecting all the text lets typing replace the whole formula.
            tb.SelectAll();
            return tb;
        }

        /// <summary>
        /// A new TextBlock is built on every call. It is one-way and formatted by Converter, which
        /// may be null.
        /// </summary>
        protected override FrameworkElement GetViewElement()
        {
            TextBlock tb = new TextBlock
            {
                DataContext = this,
                TextAlignment = TextAlignment
            };
            Binding binding = new Binding
            {
                Path = new PropertyPath("Formula.DisplayText"),
                Source = this,
                Mode = BindingMode.OneWay,
                Converter = Converter
            };
            tb.SetBinding(TextBlock.TextProperty, binding);

            return tb;
        }
    }
}
