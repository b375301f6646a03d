/*
 * Provides a combo-box edit control. In edit mode it builds a DevExpress ComboBoxEdit whose
 * EditValue is two-way bound to this control's Value with explicit updates, and a closed popup
 * commits the edit. In view mode it shows DisplayValue, either in a TextBlock or as the
 * DataContext of the loaded ItemTemplate. DisplayValue is recomputed whenever Value changes and
 * before watermark visibility is set. It is found by matching the current value against each
 * item's SelectedValuePath property and taking that item's DisplayMemberPath property.
 */
using System.Windows;
using System.Windows.Data;
using Calteto.Repository;
using Calteto.Tools;

namespace Calteto.UI.Tools;

public class ValueComboEditControl : ItemsEditControl
{
    protected override FrameworkElement GetEditElement()
    {
        var editElement = new DevExpress.Xpf.Editors.ComboBoxEdit();

        editElement.BeginInit();
        // Subtracts 10 from the actual width and clamps at 0, so a control 6 wide gives 0 rather
        // than -4.
        editElement.MinWidth = Math.Max(0, ActualWidth - 10);
        editElement.IsTextEditable = IsComboBoxEditable;
        editElement.IncrementalFiltering = true;
        // Only StartsWith maps to StartsWith; every other search mode falls back to Contains
        // filtering.
        editElement.FilterCondition = SearchMode == TextSearchMode.StartsWith
            ? DevExpress.Data.Filtering.FilterCondition.StartsWith
            : DevExpress.Data.Filtering.FilterCondition.Contains;
        editElement.ImmediatePopup = DefaultOpenDropDown;

        editElement.DisplayMember = DisplayMemberPath;
        editElement.ValueMember = SelectedValuePath;
        editElement.ItemsSource = GetItemsSource();

        if (ItemTemplate != null)
        {
            editElement.ItemTemplate = ItemTemplate;
        }

        // With an explicit trigger, edits reach Value only when the binding expression saved in
        // _editBinding is told to update the source.
        var binding = new Binding("Value")
        {
            Source = this,
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.Explicit
        };

        editElement.SetBinding(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty, binding);

        // When the bound Value is null, the editor is seeded from the data context property named
        // by ValueBinding, so an existing row value still appears as the selection.
        if (editElement.EditValue == null)
        {
            var value = GetValue();
            if (value != null)
            {
                editElement.EditValue = value;
            }
        }

        _editBinding = editElement.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty);

        // Closing the drop-down commits and ends the edit, so choosing an item needs no further
        // step; nothing happens if editing already ended or was cancelled.
        editElement.PopupClosed += (_, _) =>
        {
            if (IsEditing && !IsEditCanceled)
            {
                CommitAndEndEdit();
            }
        };

        // EndInit runs only after all properties, items and bindings are set, so the editor
        // applies them together.
        editElement.EndInit();
        return editElement;
    }

    public static readonly DependencyProperty DefaultOpenDropDownProperty =
        DependencyProperty.Register(nameof(DefaultOpenDropDown), typeof(bool), typeof(ValueComboEditControl),
            new PropertyMetadata(true));
    public bool DefaultOpenDropDown
    {
        get => (bool)GetValue(DefaultOpenDropDownProperty);
        set => SetValue(DefaultOpenDropDownProperty, value);
    }

    public static readonly DependencyProperty ItemTemplateProperty =
        DependencyProperty.Register(nameof(ItemTemplate), typeof(DataTemplate), typeof(ValueComboEditControl),
            new PropertyMetadata(null));
    public DataTemplate? ItemTemplate
    {
        get => (DataTemplate?)GetValue(ItemTemplateProperty);
        set => SetValue(ItemTemplateProperty, value);
    }

    protected override FrameworkElement GetViewElement()
    {
        var template = ItemTemplate;
        if (template == null)
        {
            var viewElement = new System.Windows.Controls.TextBlock
            {
                DataContext = DataContext,
                TextAlignment = TextAlignment
            };
            var binding = new Binding("DisplayValue")
            {
                Source = this,
                Mode = BindingMode.OneWay
            };
            viewElement.SetBinding(System.Windows.Controls.TextBlock.TextProperty, binding);
            return viewElement;
        }

        // The template's content gets DisplayValue as its DataContext, so bindings inside the
        // template resolve against the display value rather than the row.
        var element = template.LoadContent() as FrameworkElement;
        if (element != null)
        {
            var binding = new Binding("DisplayValue")
            {
                Source = this,
                Mode = BindingMode.OneWay
            };
            element.SetBinding(FrameworkElement.DataContextProperty, binding);
        }
        return element!;
    }

    protected override object? GetValue()
    {
        // Reads the value straight from DataContext by the binding's path instead of from Value;
        // it returns null when there is no binding, the path is empty, or there is no data
        // context.
        var path = ValueBinding?.Path?.Path;
        if (path.NotEmpty())
        {
            return DataContext?.GetProperty(path!);
        }

        return null;
    }

    protected override void ValuePropertyChanged()
    {
        UpdateDisplayValue();
    }

    public static readonly DependencyProperty IsComboBoxEditableProperty =
        DependencyProperty.Register(nameof(IsComboBoxEditable), typeof(bool), typeof(ValueComboEditControl),
            new PropertyMetadata(false));
    public bool IsComboBoxEditable
    {
        get => (bool)GetValue(IsComboBoxEditableProperty);
        set => SetValue(IsComboBoxEditableProperty, value);
    }

    public static readonly DependencyProperty DisplayMemberPathProperty =
        DependencyProperty.Register(nameof(DisplayMemberPath), typeof(string), typeof(ValueComboEditControl),
            new PropertyMetadata(null));
    public string? DisplayMemberPath
    {
        get => (string?)GetValue(DisplayMemberPathProperty);
        set => SetValue(DisplayMemberPathProperty, value);
    }

    public static readonly DependencyProperty SelectedValuePathProperty =
        DependencyProperty.Register(nameof(SelectedValuePath), typeof(string), typeof(ValueComboEditControl),
            new PropertyMetadata(null));
    public string? SelectedValuePath
    {
        get => (string?)GetValue(SelectedValuePathProperty);
        set => SetValue(SelectedValuePathProperty, value);
    }

    public static readonly DependencyProperty DisplayValueProperty =
        DependencyProperty.Register(nameof(DisplayValue), typeof(object), typeof(ValueComboEditControl),
            new PropertyMetadata(null));
    public object? DisplayValue
    {
        get => GetValue(DisplayValueProperty);
        set => SetValue(DisplayValueProperty, value);
    }

    /// <summary>
    /// Example: value 3, SelectedValuePath "Id", DisplayMemberPath "Name" finds the item whose Id
    /// equals 3 and shows its Name. With no SelectedValuePath, items are compared to the value
    /// directly. With no match or no items, the raw value is shown; a null value gives null.
    /// </summary>
    private void UpdateDisplayValue()
    {
        var val = GetValue();
        if (val != null)
        {
            // OfType skips null items, so the lookups below never receive a null item.
            var source = GetItemsSource().OfType<object>();
            if (source.Any())
            {
                var displayMember = DisplayMemberPath;
                object? obj = null;
                var path = SelectedValuePath;
                if (path == null)
                {
                    obj = source.FirstOrDefault(o => Equals(o, val));
                }
                else
                {
                    obj = source.FirstOrDefault(j =>
                    {
                        var jVal = j.GetProperty(path);
                        return jVal != null && jVal.Equals(val);
                    });
                }

                if (obj != null)
                {
                    // Without a DisplayMemberPath, the whole matched item becomes the display
                    // value.
                    DisplayValue = displayMember == null ? obj : obj.GetProperty(displayMember);
                }
                else
                {
                    DisplayValue = val;
                }
                
                return;
            }

            DisplayValue = val;
            return;
        }
        DisplayValue = null;
    }

    protected override void UpdateWatermarkVisibility()
    {
        UpdateDisplayValue();
        var visibility = Visibility.Collapsed;
        // DisplayValue is preferred; Value is used only when DisplayValue is null.
        var val = DisplayValue ?? Value;

        if (val is string valStr && valStr.IsEmpty())
        {
            visibility = Visibility.Visible;
        }
        else if (val == null)
        {
            visibility = Visibility.Visible;
        }
        else
        {
            var type = val.GetType();
            if (type.IsValueType)
            {
                // For a value type this yields its default, e.g. 0 for int or false for bool, so
                // such values also show the watermark.
                var defaultValue = Activator.CreateInstance(type);
                if (Equals(val, defaultValue))
                {
                    visibility = Visibility.Visible;
                }
            }
        }

        WatermarkVisibility = visibility;
    }
}
