/*
 * Builds a combo-box editor as the default cell of a column, binding its SelectedItem two-way with
 * PropertyChanged to the cell value and copying the column's edit, search and display settings.
 */
using Calteto.Tools;
using System.Windows;
using System.Windows.Data;

namespace Calteto.UI.Tools
{
    public class ComboEditColumn : ItemsColumnBase
    {
        protected override FrameworkElement GetDefaultCell(Binding b)
        {
            Binding copy = BindingFunctions.CloneBinding(b);
            copy.Mode = BindingMode.TwoWay;
            copy.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            ComboEditControl ed = new ComboEditControl();
            ed.IsMultiEdit = IsMultiEdit;
            ed.SetBinding(ItemsEditControl.SelectedItemProperty, copy);


            ed.IsEditable = IsEditable;
            ed.Watermark = Watermark;
            SetItemsSource(ed);
            ed.TextAlignment = TextAlignment;
            ed.SearchMode = SearchMode;
            // The drop-down of these cells is never opened automatically.
            ed.AutoOpenDropDown = false;
            SetReadOnly(ed);
            SetFontSize(ed);
            return ed;
        }
    }
}
