/*
 * Builds an auto-complete editor as the default cell of a column, copying the column's settings
 * onto an AutoCompleteEditControl and binding it to the cell value.
 */
using Calteto.Tools;
using System.Windows;
using System.Windows.Data;

namespace Calteto.UI.Tools
{

    public class AutoCompleteColumn : EditColumnAdv
    {
        protected override FrameworkElement GetDefaultCell(Binding b)
        {
            // The copy is made two-way with PropertyChanged, so each keystroke or selection in the
            // editor is written to the source at once.
            Binding copy = BindingFunctions.CloneBinding(b);
            copy.Mode = BindingMode.TwoWay;
            copy.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            AutoCompleteEditControl ed = new AutoCompleteEditControl();
            ed.IsMultiEdit = IsMultiEdit;
            ed.Watermark = Watermark;
            ed.DisplayMemberPath = DisplayMemberPath;
            ed.ComboBoxBinding = ComboBoxBinding;
            // ComboBoxBinding decides whether the cell value is bound to the editor's selected
            // item or to its Value.
            if (ed.ComboBoxBinding == ComboBoxBinding.SelectedItem)
                ed.SetBinding(AutoCompleteEditControl.SelectedItemProperty, copy);
            else
                ed.SetBinding(AutoCompleteEditControl.ValueProperty, copy);
            ed.ItemsSourceMethod = base.ItemsSourceMethod;
            // An ItemsSource binding is copied from the column only when ItemsSourceMethod is
            // empty.
            if (ed.ItemsSourceMethod.IsEmpty())
                ed.SetBinding(AutoCompleteEditControl.ItemsSourceProperty, CopyItemsSourceBinding());
            ed.MinHeight = MinHeight;
            SetReadOnly(ed);
            ed.TextAlignment = TextAlignment;
            SetForeground(ed);
            SetFontSize(ed);
            return ed;
        }

        public string DisplayMemberPath
        {
            get; set;
        }
    }
}
