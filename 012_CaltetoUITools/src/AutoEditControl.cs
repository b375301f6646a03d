using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Calteto.UI.Tools
{
    /// <summary>
    /// Yes/no values get a checkbox; every other type uses the base editor.
    /// </summary>
    public class AutoEditControl : EditControl
    {
        protected override System.Windows.FrameworkElement GetEditElement()
        {
            // When Value is bound, the declared type of the source property decides. A bool?
            // property does not equal bool, so it gets the base editor. Unbound, the current value
            // decides, and null gets the base editor. A binding whose source or property name is not
            // yet resolved is treated as unbound.
            var b = GetBindingExpression(ValueProperty);
            if (b != null && b.ResolvedSource != null && b.ResolvedSourcePropertyName != null)
            {
                var type = b.ResolvedSource.GetType().GetProperty(b.ResolvedSourcePropertyName).PropertyType;
                return GetEditElement(type);
            }
            else
            {
                return GetEditElement(Value);
            }
        }
        FrameworkElement GetEditElement(Type type)
        {
            if (type == typeof(bool))
                return GetCheckBox();
            return base.GetEditElement();
        }

        FrameworkElement GetEditElement(object value)
        {
            if (value is bool)
                return GetCheckBox();
            return base.GetEditElement();
        }

        FrameworkElement GetCheckBox()
        {
            var check = new CheckBox();
            check.HorizontalAlignment = HorizontalAlignment;
            check.BorderBrush = BorderBrush;
            check.BorderThickness = new Thickness(1);
            BindEditToValue(check, ToggleButton.IsCheckedProperty);
            return check;
        }
    }
}
