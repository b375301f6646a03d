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
            textBox.LostKeyboardFocus += (_, _) => AcceptText();
        }

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource),
            typeof(object), typeof(LookUpEditBase), new PropertyMetadata(null, (d, e) => ((LookUpEditBase)d).OnItemsSourceChanged()));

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

        public static readonly DependencyProperty DisplayMemberProperty = DependencyProperty.Register(nameof(DisplayMember),
            typeof(string), typeof(LookUpEditBase), new PropertyMetadata(null));

        public string DisplayMember
        {
            get => (string)GetValue(DisplayMemberProperty);
            set => SetValue(DisplayMemberProperty, value);
        }

        public static readonly DependencyProperty ValueMemberProperty = DependencyProperty.Register(nameof(ValueMember),
            typeof(string), typeof(LookUpEditBase), new PropertyMetadata(null));

        public string ValueMember
        {
            get => (string)GetValue(ValueMemberProperty);
            set => SetValue(ValueMemberProperty, value);
        }

        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(nameof(ItemTemplate),
            typeof(DataTemplate), typeof(LookUpEditBase), new PropertyMetadata(null, (d, e) => ((LookUpEditBase)d).list.ItemTemplate = (DataTemplate)e.NewValue));

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public static readonly DependencyProperty ImmediatePopupProperty = DependencyProperty.Register(nameof(ImmediatePopup),
            typeof(bool), typeof(LookUpEditBase), new PropertyMetadata(false));

        public bool ImmediatePopup
        {
            get => (bool)GetValue(ImmediatePopupProperty);
            set => SetValue(ImmediatePopupProperty, value);
        }

        /// <summary>The box shows the item's display text either way; the item template applies to the list.</summary>
        public static readonly DependencyProperty ApplyItemTemplateToSelectedItemProperty = DependencyProperty.Register(
            nameof(ApplyItemTemplateToSelectedItem), typeof(bool), typeof(LookUpEditBase), new PropertyMetadata(false));

        public bool ApplyItemTemplateToSelectedItem
        {
            get => (bool)GetValue(ApplyItemTemplateToSelectedItemProperty);
            set => SetValue(ApplyItemTemplateToSelectedItemProperty, value);
        }

        public bool IncrementalFiltering { get; set; }
        public bool AutoComplete { get; set; }
        public FilterCondition FilterCondition { get; set; } = FilterCondition.StartsWith;
        public bool ShowPopupIfItemsSourceEmpty { get; set; } = true;

        /// <summary>
        /// Raised for typed text that matches no item; a handler that adds the item sets Handled, and the text
        /// is then looked up again.
        /// </summary>
        public event ProcessNewValueEventHandler ProcessNewValue;

        IEnumerable<object> Items => (ItemsSource as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>();

        protected override bool CanShowPopup() => ShowPopupIfItemsSourceEmpty || Items.Any();

        protected string DisplayText(object item) => item == null ? "" : (Member(item, DisplayMember) ?? item)?.ToString() ?? "";

        /// <summary>
        /// Members are read by reflection on public properties only. A DataRowView from a DataTable
        /// has its columns as descriptors, not properties, so a column name gives null here, while
        /// DevExpress lookup editors do show and match DataTable columns.
        /// </summary>
        protected internal static object Member(object item, string path)
        {
            if (string.IsNullOrEmpty(path))
                return item;
            object value = item;
            foreach (var name in path.Split('.'))
                value = value?.GetType().GetProperty(name)?.GetValue(value);
            return value;
        }

        void OnItemsSourceChanged()
        {
            Refilter(null);
            // A value that arrived before the items is matched again.
            if (SelectedItem == null && EditValue != null)
                SyncFromEditValue(EditValue);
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
                SyncFromEditValue(newValue);
            base.OnEditValueChanged(oldValue, newValue);
        }

        void SyncFromEditValue(object value)
        {
            syncing = true;
            var item = Items.FirstOrDefault(i => Equals(Member(i, ValueMember), value));
            SelectedItem = item;
            Text = item != null ? DisplayText(item) : value?.ToString() ?? "";
            syncing = false;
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

        bool Matches(object item, string text) =>
            FilterCondition is FilterCondition.Contains or FilterCondition.Like
                ? DisplayText(item).Contains(text, StringComparison.OrdinalIgnoreCase)
                : DisplayText(item).StartsWith(text, StringComparison.OrdinalIgnoreCase);

        void Refilter(string text)
        {
            // The list gets a copy of the items, so items later added to or removed from an
            // observable ItemsSource do not appear until the next refilter (typing or a new
            // ItemsSource). DevExpress's ComboBoxEdit follows collection changes as they happen.
            list.ItemsSource = string.IsNullOrEmpty(text) ? Items.ToList() : Items.Where(i => Matches(i, text)).ToList();
            if (list.SelectedItem == null && list.Items.Count > 0 && !string.IsNullOrEmpty(text))
                list.SelectedIndex = 0;
        }

        /// <summary>
        /// Typed text takes the item it names; text that names none goes to ProcessNewValue, and is dropped when
        /// no handler takes it.
        /// </summary>
        void AcceptText()
        {
            if (syncing || IsTextEditable == false || Text == DisplayText(SelectedItem))
                return;
            var item = Items.FirstOrDefault(i => string.Equals(DisplayText(i), Text, StringComparison.OrdinalIgnoreCase));
            if (item == null && !string.IsNullOrEmpty(Text))
            {
                var args = new ProcessNewValueEventArgs(Text);
                ProcessNewValue?.Invoke(this, args);
                if (args.Handled)
                    item = Items.FirstOrDefault(i => string.Equals(DisplayText(i), args.DisplayText, StringComparison.OrdinalIgnoreCase));
            }
            if (item != null || string.IsNullOrEmpty(Text))
                SelectedItem = item;
            else
                OnSelectedItemChanged(SelectedItem);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (IsPopupOpen && e.Key == Key.Down && textBox.IsKeyboardFocusWithin && list.Items.Count > 0)
            {
                list.SelectedIndex = Math.Min(list.SelectedIndex + 1, list.Items.Count - 1);
                (list.ItemContainerGenerator.ContainerFromIndex(list.SelectedIndex) as UIElement)?.Focus();
                e.Handled = true;
            }
            else if (e.Key == Key.Enter && textBox.IsKeyboardFocusWithin)
            {
                // AutoComplete takes the first match of the typed text.
                var item = IsPopupOpen ? list.SelectedItem ?? (AutoComplete ? list.Items.Cast<object>().FirstOrDefault() : null) : null;
                if (item != null)
                    Choose(item);
                else
                    AcceptText();
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsTextEditable == false)
                ShowPopup();
        }
    }

    public class ComboBoxEdit : LookUpEditBase
    {
    }

    public delegate void ProcessNewValueEventHandler(DependencyObject sender, ProcessNewValueEventArgs e);

    public class ProcessNewValueEventArgs : RoutedEventArgs
    {
        public ProcessNewValueEventArgs(string displayText) => DisplayText = displayText;

        public string DisplayText { get; set; }
    }
}
