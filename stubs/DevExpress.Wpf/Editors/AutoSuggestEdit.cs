// Stand-in for DevExpress.Xpf.Editors.AutoSuggestEdit (DevExpress WPF editors): a text box that asks for
// suggestions as the text changes and lists them in its drop-down.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DevExpress.Xpf.Editors
{
    public class AutoSuggestEdit : PopupBaseEdit
    {
        readonly ListBox list = new() { MaxHeight = 300, MinWidth = 120 };
        bool choosing;

        public AutoSuggestEdit()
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
            typeof(IEnumerable), typeof(AutoSuggestEdit), new PropertyMetadata(null, (d, e) => ((AutoSuggestEdit)d).list.ItemsSource = (IEnumerable)e.NewValue));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string DisplayMember
        {
            get => list.DisplayMemberPath;
            set => list.DisplayMemberPath = value;
        }

        public string TextMember { get; set; }

        public DataTemplate ItemTemplate
        {
            get => list.ItemTemplate;
            set => list.ItemTemplate = value;
        }

        public bool ImmediatePopup { get; set; }

        /// <summary>Raised whenever the text changes, so the owner can fetch suggestions for it.</summary>
        public event EventHandler<AutoSuggestEditQuerySubmittedEventArgs> QuerySubmitted;

        protected override void OnTextChanged(string oldText, string newText)
        {
            if (choosing)
                return;
            // Typed text is the value until a suggestion is chosen.
            choosing = true;
            EditValue = newText;
            choosing = false;
            QuerySubmitted?.Invoke(this, new AutoSuggestEditQuerySubmittedEventArgs(newText));
            if (ImmediatePopup && ItemsSource != null)
                ShowPopup();
        }

        protected override void OnEditValueChanged(object oldValue, object newValue)
        {
            if (!choosing)
            {
                choosing = true;
                Text = ItemText(newValue);
                choosing = false;
            }
            base.OnEditValueChanged(oldValue, newValue);
        }

        string ItemText(object item) =>
            (item == null || string.IsNullOrEmpty(TextMember) ? item : LookUpEditBase.Member(item, TextMember))?.ToString() ?? "";

        void Choose(object item)
        {
            if (item == null)
                return;
            choosing = true;
            EditValue = item;
            Text = ItemText(item);
            choosing = false;
            ClosePopup();
            textBox.Focus();
        }
    }

    public class AutoSuggestEditQuerySubmittedEventArgs : RoutedEventArgs
    {
        public AutoSuggestEditQuerySubmittedEventArgs(string text) => Text = text;

        public string Text { get; }
    }
}
