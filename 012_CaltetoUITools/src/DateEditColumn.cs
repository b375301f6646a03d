/*
 * Builds a date editor as the default cell of a column, bound two-way to the cell value with
 * PropertyChanged and given the column's watermark, width, alignment, read-only state and font
 * size.
 */
using Calteto.Tools;
using System.Windows;
using System.Windows.Data;

namespace Calteto.UI.Tools
{
    public class DateEditColumn : EditColumn
    {

        protected override FrameworkElement GetDefaultCell(Binding binding)
        {
            switch (binding)
            {
                case Binding b:
                    Binding copy = b.CloneBinding();
                    copy.Mode = BindingMode.TwoWay;
                    copy.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    DateEditControl ed = new DateEditControl();
                    ed.Watermark = Watermark;
                    ed.MaxWidth = MaxWidth;
                    ed.TextAlignment = TextAlignment;
                    ed.SetBinding(EditControl.ValueProperty, copy);
                    SetReadOnly(ed);
                    SetFontSize(ed);
                    return ed;
                // The type pattern never matches null, so only a null binding ends here and gets
                // an empty TextBlock.
                default:
                    return new System.Windows.Controls.TextBlock();
            }
        }
    }
}
