// Stand-in for DevExpress.Xpf.Editors.LookUpEditBase and ComboBoxEdit (DevExpress WPF editors): a drop-down
// list that filters its items by the typed text.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Data.Filtering;

namespace DevExpress.Xpf.Editors
{
    public class LookUpEditBase : PopupBaseEdit
    {
        protected readonly ListBox list = new() { MaxHeight = 300, MinWidth = 120 };
        bool syncing;

        public LookUpEditBase()
        {
            PopupContent = list;
            list.PreviewMouseLeftButtonUp += (_, e) =>
            {
                if (ItemsControl.ContainerFromElement(list, e.OriginalSource as DependencyObject) is ListBoxItem item)
                    Choose(item.DataContext);
            };
            list.KeyDown += (_, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    Choose(list.SelectedItem);
                    e.Handled = true;
                }
            };
        }

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource),
            typeof(object), typeof(LookUpEditBase), new PropertyMetadata(null, (d, e) => ((LookUpEditBase)d).Refilter(null)));

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem),
            typeof(object), typeof(LookUpEditBase), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((LookUpEditBase)d).OnSelectedItemChanged(e.NewValue)));

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }

        public DataTemplate ItemTemplate
        {
            get => list.ItemTemplate;
            set => list.ItemTemplate = value;
        }

        public bool ImmediatePopup { get; set; }
        public bool IncrementalFiltering { get; set; }
        public bool AutoComplete { get; set; }
        public FilterCondition FilterCondition { get; set; } = FilterCondition.StartsWith;
        public bool ShowPopupIfItemsSourceEmpty { get; set; } = true;

        public bool IsTextEditable
        {
            get => !textBox.IsReadOnly;
            set => textBox.IsReadOnly = !value;
        }

        IEnumerable<object> Items => (ItemsSource as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>();

        protected override bool CanShowPopup() => ShowPopupIfItemsSourceEmpty || Items.Any();

        protected string DisplayText(object item) => item == null ? "" : (Member(item, DisplayMember) ?? item)?.ToString() ?? "";

        protected static object Member(object item, string path)
        {
            if (string.IsNullOrEmpty(path))
                return item;
            object value = item;
            foreach (var name in path.Split('.'))
                value = value?.GetType().GetProperty(name)?.GetValue(value);
            return value;
        }

        protected virtual void Choose(object item)
        {
            if (item == null)
                return;
            SelectedItem = item;
            ClosePopup();
            textBox.Focus();
        }

        void OnSelectedItemChanged(object item)
        {
            if (syncing)
                return;
            syncing = true;
            EditValue = item == null ? null : Member(item, ValueMember);
            Text = DisplayText(item);
            list.SelectedItem = item;
            syncing = false;
        }

        protected override void OnEditValueChanged(object oldValue, object newValue)
        {
            if (!syncing)
            {
                syncing = true;
                var item = Items.FirstOrDefault(i => Equals(Member(i, ValueMember), newValue));
                SelectedItem = item;
                Text = item != null ? DisplayText(item) : newValue?.ToString() ?? "";
                syncing = false;
            }
            base.OnEditValueChanged(oldValue, newValue);
        }

        /// <summary>
        /// Typing filters the list (IncrementalFiltering) and opens it (ImmediatePopup).
        /// </summary>
        protected override void OnTextChanged(string oldText, string newText)
        {
            if (syncing || !textBox.IsKeyboardFocusWithin)
                return;
            Refilter(IncrementalFiltering ? newText : null);
            if (ImmediatePopup)
                ShowPopup();
        }

        void Refilter(string text)
        {
            list.ItemsSource = string.IsNullOrEmpty(text)
                ? Items.ToList()
                : Items.Where(i => FilterCondition == FilterCondition.Contains || FilterCondition == FilterCondition.Like
                    ? DisplayText(i).Contains(text, StringComparison.OrdinalIgnoreCase)
                    : DisplayText(i).StartsWith(text, StringComparison.OrdinalIgnoreCase)).ToList();
            if (list.SelectedItem == null && list.Items.Count > 0 && !string.IsNullOrEmpty(text))
                list.SelectedIndex = 0;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (IsPopupOpen && e.Key == Key.Down && textBox.IsKeyboardFocusWithin && list.Items.Count > 0)
            {
                list.SelectedIndex = Math.Min(list.SelectedIndex + 1, list.Items.Count - 1);
                (list.ItemContainerGenerator.ContainerFromIndex(list.SelectedIndex) as UIElement)?.Focus();
                e.Handled = true;
            }
            else if (e.Key == Key.Enter && IsPopupOpen && textBox.IsKeyboardFocusWithin)
            {
                // AutoComplete takes the first match of the typed text.
                Choose(list.SelectedItem ?? (AutoComplete ? list.Items.Cast<object>().FirstOrDefault() : null));
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!IsTextEditable)
                ShowPopup();
        }
    }

    public class ComboBoxEdit : LookUpEditBase
    {
    }
}
