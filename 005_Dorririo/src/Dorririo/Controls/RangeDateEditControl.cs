/*
 * Shows a date range as read-only text and swaps in a RangeDatePicker when editing starts, with
 * the picker's Date bound two-way to this control's Value. A mouse press always enters editing.
 * Losing keyboard focus leaves editing unless focus stays on this control, lands on a Window, or
 * moves into the picker's calendar, type list or dropdown button. The text element is built once
 * and reused, and any pending picker value is pushed to Value before it is shown. The watermark
 * appears whenever the value counts as empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Calteto.Documents;
using Calteto.Repository;
using Calteto.Tools;
using Calteto.UI.Tools;
using Cards.Documents;
using Cards.Services;

namespace DorriRio.Controls;

/// <summary>
/// View/edit element for a date range within an <see cref="EditControl"/>, using a
/// <see cref="RangeDatePicker"/> to edit a <see cref="DateRange"/>.
/// </summary>
public class RangeDateEditControl : EditControl
{
    /// <summary>
    /// Latest picker built by GetEditElement; focus handling checks it for popup focus and
    /// GetViewElement flushes its binding.
    /// </summary>
    RangeDatePicker editElement;
    TextBlock viewElement;
    
    /// <summary>
    /// Each call builds a new picker. The PropertyChanged trigger makes Value follow every picker
    /// change instead of waiting for focus loss.
    /// </summary>
    protected override FrameworkElement GetEditElement()
    {
        var editelement = new RangeDatePicker();
        // All setup runs between BeginInit and EndInit, so the picker finishes initializing only
        // after its binding and options are in place.
        editelement.BeginInit();
        editelement.DataContext = this;

        var bind = new Binding("Value")
        {
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
        };
        editelement.SetBinding(RangeDatePicker.DateProperty, bind);
        // The expression is kept in _editBinding, a field that is not declared in this class.
        _editBinding = editelement.GetBindingExpression(RangeDatePicker.DateProperty);

        editelement.OpenOnFocus = true;
        editElement = editelement;

        editelement.EndInit();

        return editelement;
    }
    
    protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        RootLostKeyboardFocus(e);
        // Focus moving between descendants keeps IsKeyboardFocusWithin true, so the exceptions
        // below are checked only once focus leaves the whole subtree.
        if (!IsKeyboardFocusWithin)
        {
            if (IsFocused)
                return;

            if (e.NewFocus is Window)
                return;
            
            // A null picker gives false here, so editing ends.
            if (editElement?.ContainsPopupFocus(e.NewFocus) ?? false)
                return;

            IsEditing = false;
        }
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        e.Handled = true;
        RootOnMouseDown(e);
        IsEditing = true;
    }

    /// <summary>
    /// Read-only controls never swap in the editor; otherwise a fresh picker replaces Content and
    /// the cancel flag is reset.
    /// </summary>
    protected override void LoadEditor()
    {
        if (IsReadOnly)
            return;

        WatermarkVisibility = Visibility.Hidden;
        var editelement = GetEditElement();
    
        Content = editelement;
        _editCanceled = false;
    }

    void OpenDropdown()
    {
        Action open = delegate ()
        {
            editElement.IsOpen = true;
        };

        // ContextIdle priority defers opening until pending higher-priority dispatcher work has
        // run; editElement must already be set by then.
        Dispatcher.BeginInvoke(open, System.Windows.Threading.DispatcherPriority.ContextIdle);
    }

    protected override FrameworkElement GetViewElement()
    {
        var edit = editElement;
        // Pushes the picker's current Date to Value first, so the text shows the last edit.
        edit?.GetBindingExpression(RangeDatePicker.DateProperty)?.UpdateSource();
        if (viewElement != null)
            return viewElement;

        var textblock = new TextBlock();
        textblock.DataContext = this;
        textblock.TextAlignment = TextAlignment;
        
        // Shows Value.ValueString one-way; the text never writes back.
        var bind = new Binding("Value.ValueString")
        {
            Source = this,
            Mode = BindingMode.OneWay
        };
        textblock.SetBinding(TextBlock.TextProperty, bind);

        viewElement = textblock;

        return viewElement;
    }

    protected override void UpdateWatermarkVisibility()
    {
        var visibility = Visibility.Collapsed;
        // Falls back to GetValue() when Value is null.
        var value = Value ?? GetValue();

        var be = GetBindingExpression(ValueProperty);
        if (be?.Status == BindingStatus.Unattached)
        {
            var dc = be.DataItem;
        }

        // Empty means an unset DateRange, an empty string, null, or a double or int equal to zero;
        // other types are compared with a default instance.
        if (value is DateRange range && !range.HasValue)
            visibility = Visibility.Visible;
        else if (value is string s && s.IsEmpty())
            visibility = Visibility.Visible;
        else if (value == null)
            visibility = Visibility.Visible;
        else if (value is double d && d == 0)
            visibility = Visibility.Visible;
        else if (value is int i && i == 0)
            visibility = Visibility.Visible;
        else
        {
            var type = value.GetType();
            // Default instances are cached per type in defaultValues; a value type gets one from
            // Activator.CreateInstance the first time it is seen.
            if (defaultValues.ContainsKey(type))
            {
                var dv = defaultValues[type];
                if (value == dv)
                    visibility = Visibility.Visible;
            }
            else if (type.IsValueType)
            {
                var item = Activator.CreateInstance(type);
                defaultValues.Add(type, item);

                if (value == item)
                    visibility = Visibility.Visible;
            }
        }
        
        WatermarkVisibility = visibility;
    }
}
