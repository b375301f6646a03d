/*
 * Builds a column's default edit cell: an EditControlAdv bound two-way to the cell's binding and
 * set up from the column's own settings.
 */
namespace Calteto.UI.Tools;

using DevExpress.Data.Filtering;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

public class EditColumnAdv : ItemsColumnBase
    {
    protected override FrameworkElement  GetDefaultCell(Binding b)
        {
        // Mode and trigger are set on the object CloneBinding returns, not on b, so each change of
        // Value is written back to the source at once.
        var bclone = b.CloneBinding();
        bclone.Mode = BindingMode.TwoWay;
        bclone.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

        var control = new EditControlAdv() {
                                          IsMultiEdit = IsMultiEdit,
                                          MinHeight = MinHeight,
                                          AcceptsCtrlReturn = AcceptsCtrlReturn,
                                          SuggestionMode = FilterCondition.Contains,
                                          AcceptsReturn = AcceptsReturn,

                                          };
        control.SetBinding(EditControl.ValueProperty, bclone);
        control.Watermark = Watermark;
        // A CharacterCasing other than Normal wins. For example, Upper stays Upper, while Normal
        // falls back to the CharacterCasting value.
        control.CharacterCasing = CharacterCasing != CharacterCasing.Normal ? CharacterCasing : CharacterCasting;
        control.ComboBoxBinding = ComboBoxBinding;
        // SetItemsSource copies ItemsSourceMethod and binds ItemsSource one-way only when that
        // method is empty.
        SetItemsSource(control);
        SetReadOnly(control);
        control.TextAlignment = TextAlignment;
        SetForeground(control);
        SetFontSize(control);
        return control;
        }
    }
