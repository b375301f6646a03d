/*
 * Defines a column whose cells are ValueComboEditControl instances. Each cell is bound two ways to
 * the column's value binding, and the combo settings are copied from the column as plain values.
 */
namespace Calteto.UI.Tools;

using System.Windows;
using System.Windows.Controls;

public class ValueComboBoxColumn : ItemsColumnBase
{
	protected override FrameworkElement GetDefaultCell(System.Windows.Data.Binding b)
	{
		// Cloning leaves the caller's binding unchanged. TwoWay with a PropertyChanged trigger
		// writes each selection to the source at once.
		var binding = BindingFunctions.CloneBinding(b);
		binding.Mode = System.Windows.Data.BindingMode.TwoWay;
		binding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
		var edit = new ValueComboEditControl();
		
		edit.SetBinding(ValueComboEditControl.ValueProperty, binding);
		
		edit.IsMultiEdit = IsMultiEdit;
		SetItemsSource(edit);
		
		edit.Watermark = Watermark;
		edit.DisplayMemberPath = DisplayMemberPath;
		edit.SelectedValuePath = SelectedValuePath;
		edit.IsComboBoxEditable = IsComboBoxEditable;
		edit.SearchMode = SearchMode;
		edit.DefaultOpenDropDown = DefaultOpenDropDown;	
		
		// The base helpers apply the column's font size, read-only state and foreground to the new
		// control.
		SetFontSize(edit);
		SetReadOnly(edit);
		SetForeground(edit);
		return edit;
	}

	public string DisplayMemberPath
    {
        get => (string)GetValue(DisplayMemberPathProperty);
        set => SetValue(DisplayMemberPathProperty, value);
    }

    /// <summary>
    /// Defaults to null, like SelectedValuePath. Both are copied to each cell as they are.
    /// </summary>
    public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register(
      "DisplayMemberPath", typeof(string), typeof(ValueComboBoxColumn), new PropertyMetadata(null));

	public string SelectedValuePath
    {
        get => (string)GetValue(SelectedValuePathProperty);
        set => SetValue(SelectedValuePathProperty, value);
    }

    public static readonly DependencyProperty SelectedValuePathProperty = DependencyProperty.Register(
      "SelectedValuePath", typeof(string), typeof(ValueComboBoxColumn), new PropertyMetadata(null));

	public bool IsComboBoxEditable
    {
        get => (bool)GetValue(IsComboBoxEditableProperty);
        set => SetValue(IsComboBoxEditableProperty, value);
    }

    /// <summary>
    /// Defaults to false, so the combo box is not editable unless this is enabled.
    /// </summary>
    public static readonly DependencyProperty IsComboBoxEditableProperty = DependencyProperty.Register(
      "IsComboBoxEditable", typeof(bool), typeof(ValueComboBoxColumn), new PropertyMetadata(false));
}
