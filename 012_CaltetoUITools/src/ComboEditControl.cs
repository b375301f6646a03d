using System;
using DevExpress.Xpf.Editors;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Calteto.Tools;
using Calteto.Repository;

namespace Calteto.UI.Tools
{
    /// <summary>
    /// Drop-down editor over ItemsEditControl. Swaps a read-only TextBlock for a ComboBoxEdit while
    /// editing, and keeps SelectedItem, Value and DisplayValue in step.
    /// </summary>
    public class ComboEditControl : ItemsEditControl
    {
        private ComboBoxEdit editor;

        /// <summary>
        /// Builds a new ComboBoxEdit on every call and keeps it in the field, so CommitEdit reads
        /// only the most recently created editor.
        /// </summary>
        protected override System.Windows.FrameworkElement GetEditElement()
        {
            editor = new ComboBoxEdit();

            // Settings go inside BeginInit/EndInit so the editor applies them as one batch.
            // SelectedItem is set last, after ItemsSource, so it can be matched against the loaded
            // list.
            editor.BeginInit();
            // Leaves a 10-unit margin inside the host. If the host is narrower than 10, the result
            // is held at 0.
            editor.MinWidth = Math.Max(0, ActualWidth - 10);
            editor.ItemsSource = GetItemsSource();
            editor.DisplayMember = DisplayMemberPath;
            editor.ImmediatePopup = AutoOpenDropDown;
            editor.IsTextEditable = IsEditable;
            editor.IncrementalFiltering = true;
            editor.AutoComplete = true;
            editor.FilterCondition = DevExpress.Data.Filtering.FilterCondition.Contains;
            editor.SelectedItem = SelectedItem;
            editor.EndInit();

            return editor;
        }//override GetEditElement() ends with { editor = new ... }

        public static readonly DependencyProperty AutoOpenDropDownProperty =
            DependencyProperty.Register(nameof(AutoOpenDropDown), typeof(bool), typeof(ComboEditControl), new PropertyMetadata(true));
        public bool AutoOpenDropDown
        {
            get { return (bool)GetValue(AutoOpenDropDownProperty); }
            set { SetValue(AutoOpenDropDownProperty, value); }
        }

        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register(nameof(IsEditable), typeof(bool), typeof(ComboEditControl), new PropertyMetadata(true));
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        /// <summary>
        /// Writes the editor's choice back only when the edit was not cancelled. A cancelled edit
        /// keeps the previous SelectedItem.
        /// </summary>
        protected override void CommitEdit()
        {
            base.CommitEdit();
            if (editor != null && !IsEditCanceled)
                SelectedItem = editor.SelectedItem;
        }
        protected override System.Windows.FrameworkElement GetViewElement()
        {
            TextBlock viewElement = new()
            {
                DataContext = this,
                TextAlignment = this.TextAlignment,
            };

            // With a DisplayMemberPath of "Name", the path becomes SelectedItem.Name, so the view
            // shows that member rather than the item's ToString.
            System.Windows.Data.Binding binding = new("SelectedItem");
            if (DisplayMemberPath.NotEmpty())
                binding.Path = binding.Path.AddTo(DisplayMemberPath);
            binding.Source = this;
            binding.Mode = System.Windows.Data.BindingMode.OneWay;

            viewElement.SetBinding(TextBlock.TextProperty, binding);
            return viewElement;
        }//override GetViewElement() ends with { TextBlock viewElement = new ... }

        /// <summary>
        /// Reads the bound property straight off the DataContext by the ValueBinding path. With no
        /// binding or no path there is nothing to read, so it gives null.
        /// </summary>
        protected override object GetValue()
        {
            var path = ValueBinding?.Path?.Path;
            if (path.NotEmpty())
                return DataContext?.GetProperty(path);

            return null;
        }
        /// <summary>
        /// Maps an incoming Value to the matching item by keying the loaded items on
        /// SelectedValuePath, or on the item itself when no path is set.
        /// </summary>
        protected override void ValuePropertyChanged()
        {
            try
            {
                var val = Value;
                string valPath = SelectedValuePath;
                Dictionary<object, object> _tmpValuePath = loadedItemsSource
                    .OfType<object>()
                    .ToSafeDictionary(o => valPath == null ? o : o.GetProperty(valPath));
                // A non-null Value with no items yet returns early and leaves SelectedItem
                // untouched, so a value that arrives before the list has loaded is not wiped.
                if (val != null)
                    //if null will return from here just incase the source is still loading
                    if (_tmpValuePath == null || _tmpValuePath.Count == 0)
                        return;

                // A Value that matches no key becomes the SelectedItem itself. This covers the
                // case where Value is already the item object.
                if (_tmpValuePath == null || val == null)
                    SelectedItem = null;
                else if (_tmpValuePath.ContainsKey(val))
                {
                    var selItem = _tmpValuePath[val];
                    SelectedItem = selItem;
                }
                else
                    SelectedItem = val;
            }
            catch (Exception ex)
            {
                // Errors are passed to ErrorCatcher rather than thrown out of the property-change
                // callback.
                ErrorCatcher.RaiseError(ex);
            }
        }//override ValuePropertyChanged() ends with { var val = Value; ... }

        public static readonly DependencyProperty IsComboBoxEditableProperty =
                    DependencyProperty.Register(nameof(IsComboBoxEditable), typeof(bool), typeof(ComboEditControl), new PropertyMetadata(false));
        public bool IsComboBoxEditable
        {
            get { return (bool)GetValue(IsComboBoxEditableProperty); }
            set { SetValue(IsComboBoxEditableProperty, value); }
        }

        protected System.Windows.Data.Binding SelectedItemBinding
        {
            get
            {
                var bindingExpression = GetBindingExpression(ItemsEditControl.SelectedItemProperty);
                return bindingExpression == null ? null : bindingExpression.ParentBinding.CloneBinding();
            }
        }

        public static readonly DependencyProperty DisplayMemberPathProperty =
            DependencyProperty.Register(nameof(DisplayMemberPath), typeof(string), typeof(ComboEditControl), new PropertyMetadata(null));
        public string DisplayMemberPath
        {
            get { return (string)GetValue(DisplayMemberPathProperty); }
            set { SetValue(DisplayMemberPathProperty, value); }
        }

        public static readonly DependencyProperty SelectedValuePathProperty =
            DependencyProperty.Register(nameof(SelectedValuePath), typeof(string), typeof(ComboEditControl), new PropertyMetadata(null));
        /// <summary>
        /// The Value property when useing the data or ItemsSource or even the Value property itself will use this path to compare the Value(the currently selected value) with this items in 
        /// the data{ItemsSource} to find a match if it is the value of like the CompareID, or something and not the actuall object, if Value is the actual object then this is 
        /// unnessary
        /// </summary>
        public string SelectedValuePath
        {
            get { return (string)GetValue(SelectedValuePathProperty); }
            set { SetValue(SelectedValuePathProperty, value); }
        }

        public static readonly DependencyProperty DisplayValueProperty =
            DependencyProperty.Register(nameof(DisplayValue), typeof(object), typeof(ComboEditControl), new PropertyMetadata(null));
        public object DisplayValue
        {
            get { return GetValue(DisplayValueProperty); }
            set { SetValue(DisplayValueProperty, value); }
        }


        /// <summary>
        /// Order matters: DisplayValue first, then Value, then the watermark, which reads
        /// DisplayValue.
        /// </summary>
        protected override void OnSelectedItemChanged(object newValue)
        {
            UpdateDisplayValue();
            UpdateValue();
            UpdateWatermarkVisibilityAsync();
        }

        private void UpdateValue()
        {
            // Assigns Value only when it differs, so the change does not bounce back through
            // ValuePropertyChanged. When Value is null, it is always reassigned. The new value is
            // the item's SelectedValuePath member, or the item itself with no path or when the item
            // is already the Value (see ValuePropertyChanged).
            object newVal = SelectedValuePath == null || Equals(SelectedItem, Value) ? SelectedItem : SelectedItem?.GetProperty(SelectedValuePath);
            if (!(Value?.Equals(newVal) ?? false))
                Value = newVal;
        }
        /// <summary>
        /// With no selection, falls back to the raw Value so a value that has not been matched
        /// still shows.
        /// </summary>
        private void UpdateDisplayValue()
        {
            if (SelectedItem != null)
            {
                if (DisplayMemberPath.NotEmpty())
                    DisplayValue = SelectedItem.GetProperty(DisplayMemberPath);
                else
                    DisplayValue = SelectedItem;
            }
            else
            {
                if (Value != null)
                    DisplayValue = Value;
                else
                    DisplayValue = null;
            }
        }

        /// <summary>
        /// The watermark shows for null, an empty string, a value type at its default (for example
        /// 0 or false), or an object whose ToString is empty.
        /// </summary>
        protected override void UpdateWatermarkVisibility()
        {
            UpdateDisplayValue();

            System.Windows.Visibility tmp = System.Windows.Visibility.Hidden;
            if (DisplayValue == null)
                tmp = System.Windows.Visibility.Visible;
            else if (DisplayValue is string && DisplayValue.ToString().IsEmpty())
                tmp = System.Windows.Visibility.Visible;
            else if (DisplayValue.GetType()?.IsValueType == true)
            {
                // Boxed default of the same value type, so an int 0 compares equal here.
                var defaultValue = Activator.CreateInstance(DisplayValue.GetType());
                if (Equals(DisplayValue, defaultValue))
                    tmp = System.Windows.Visibility.Visible;
            }
            else if (DisplayValue?.ToString().IsEmpty() ?? true)
                tmp = System.Windows.Visibility.Visible;

            WatermarkVisibility = tmp;
        }
    }//ComboEditControl class ends
}
