/*
 * Provides a check box as the default cell of a column, bound two-way to ValueBinding, or an empty
 * TextBlock when the column has no value binding.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;


namespace Calteto.UI.Tools
{
    public class CheckBoxColumn : EditColumn
    {
        public override FrameworkElement GetDefaultCell()
        {
            Binding b = ValueBinding;

            if (b != null)
            {
                Binding copy = b.CloneBinding();
                copy.Mode = BindingMode.TwoWay;

                // With Explicit, the source changes only when UpdateSource is called on the
                // binding expression, not when the box is clicked.
                copy.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
                EditCheckBox ed = new EditCheckBox();
                ed.SetBinding(ToggleButton.IsCheckedProperty, copy);
                this.TransferOneWayBinding(IsReadOnlyProperty, ed, EditCheckBox.IsReadOnlyProperty, true);

                return ed;
            }

            return new TextBlock();
        }
    }
}
