/*
 * Builds a grid row style for each item based on its IsActive flag. Inactive items get white text
 * on a dark gray background, and active items get black text on white. A new Style with fresh
 * brushes is made on every call.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls.GridView;

namespace Calteto.UI.Tools;

public class EmployeeStyleSelector : StyleSelector
{
    public override Style SelectStyle(object item, DependencyObject container)
    {
        var style = new Style(typeof(GridViewRow));
        GridViewRow? itemRow = (GridViewRow)container;

        // IsActive is bound at run time, so an item without a property usable as a bool throws a
        // RuntimeBinderException.
        dynamic employee = item;
        if (!employee.IsActive)
        {
            style.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush(Colors.White)));
            style.Setters.Add(new Setter(Control.BackgroundProperty, new SolidColorBrush(Colors.DarkGray)));
        }
        else
        {
            style.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush(Colors.Black)));
            style.Setters.Add(new Setter(Control.BackgroundProperty, new SolidColorBrush(Colors.White)));
        }

        return style;
    }
}
