// Stand-in for DevExpress.Xpf.Editors.BaseEdit, TextEditBase, TextEdit, ButtonEdit, ListBoxEdit and ImageEdit
// (DevExpress WPF editors): plain WPF editors with an EditValue.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors.Settings")]
[assembly: XmlnsPrefix("http://schemas.devexpress.com/winfx/2008/xaml/editors", "dxe")]

namespace DevExpress.Xpf.Editors
{
    public class BaseEdit : ContentControl
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(nameof(EditValue),
            typeof(object), typeof(BaseEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((BaseEdit)d).OnEditValueChanged(e.OldValue, e.NewValue)));

        public object EditValue
        {
            get => GetValue(EditValueProperty);
            set => SetValue(EditValueProperty, value);
        }

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(nameof(IsReadOnly),
            typeof(bool), typeof(BaseEdit), new PropertyMetadata(false));

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public event EditValueChangedEventHandler EditValueChanged;

        protected virtual void OnEditValueChanged(object oldValue, object newValue)
        {
            EditValueChanged?.Invoke(this, new EditValueChangedEventArgs(oldValue, newValue));
        }
    }

    public delegate void EditValueChangedEventHandler(object sender, EditValueChangedEventArgs e);

    public class EditValueChangedEventArgs : RoutedEventArgs
    {
        public EditValueChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }
        public object NewValue { get; }
    }

    /// <summary>
    /// Shows Text in an inner TextBox; Text and the box stay in step both ways.
    /// </summary>
    public class TextEditBase : BaseEdit
    {
        protected readonly TextBox textBox = new() { BorderThickness = new Thickness(0), VerticalContentAlignment = VerticalAlignment.Center };

        public TextEditBase()
        {
            Focusable = false;
            IsTabStop = false;
            textBox.SetBinding(TextBox.TextProperty, new Binding(nameof(Text)) { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            textBox.SetBinding(TextBox.IsReadOnlyProperty, new Binding(nameof(IsReadOnly)) { Source = this });
            Content = textBox;
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string),
            typeof(TextEditBase), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((TextEditBase)d).OnTextChanged((string)e.OldValue, (string)e.NewValue)));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool AcceptsReturn
        {
            get => textBox.AcceptsReturn;
            set => textBox.AcceptsReturn = value;
        }

        public CharacterCasing CharacterCasing
        {
            get => textBox.CharacterCasing;
            set => textBox.CharacterCasing = value;
        }

        protected virtual void OnTextChanged(string oldText, string newText)
        {
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            if (e.OriginalSource == this)
                textBox.Focus();
        }

        /// <summary>The text box that receives the typing.</summary>
        internal TextBox EditCore => textBox;
    }

    /// <summary>
    /// A text editor whose EditValue is its Text.
    /// </summary>
    public class TextEdit : TextEditBase
    {
        bool syncing;

        protected override void OnTextChanged(string oldText, string newText)
        {
            if (!syncing)
                EditValueFromText(newText);
        }

        protected override void OnEditValueChanged(object oldValue, object newValue)
        {
            syncing = true;
            TextFromEditValue(newValue);
            syncing = false;
            base.OnEditValueChanged(oldValue, newValue);
        }

        protected virtual void EditValueFromText(string text) => EditValue = text;

        protected virtual void TextFromEditValue(object value) => Text = value?.ToString() ?? "";
    }

    /// <summary>
    /// This stub draws no buttons, only the text box it inherits from TextEdit. DevExpress's
    /// ButtonEdit shows a default button beside the text.
    /// </summary>
    public class ButtonEdit : TextEdit
    {
        /// <summary>Null counts as editable.</summary>
        public static readonly DependencyProperty IsTextEditableProperty = DependencyProperty.Register(nameof(IsTextEditable),
            typeof(bool?), typeof(ButtonEdit),
            new PropertyMetadata(null, (d, e) => ((ButtonEdit)d).textBox.IsReadOnly = (bool?)e.NewValue == false));

        public bool? IsTextEditable
        {
            get => (bool?)GetValue(IsTextEditableProperty);
            set => SetValue(IsTextEditableProperty, value);
        }
    }

    /// <summary>
    /// A list to pick from; EditValue is the ValueMember of the selected item (or the item itself).
    /// </summary>
    public class ListBoxEdit : BaseEdit
    {
        readonly ListBox list = new();
        bool syncing;

        public ListBoxEdit()
        {
            Content = list;
            // IsReadOnly is applied to nothing in this editor, so the user can still change the
            // selection and with it EditValue. A read-only DevExpress editor does not accept user
            // edits.
            list.SelectionChanged += (_, _) =>
            {
                if (syncing)
                    return;
                SelectedItem = list.SelectedItem;
            };
        }

        /// <summary>The same property as ItemsControl.ItemsSource, so either can be bound.</summary>
        public static readonly DependencyProperty ItemsSourceProperty = ItemsControl.ItemsSourceProperty.AddOwner(typeof(ListBoxEdit),
            new FrameworkPropertyMetadata(null, (d, e) => ((ListBoxEdit)d).list.ItemsSource = e.NewValue as IEnumerable));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem),
            typeof(object), typeof(ListBoxEdit), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((ListBoxEdit)d).OnSelectedItemChanged(e.NewValue)));

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public string DisplayMember
        {
            get => list.DisplayMemberPath;
            set => list.DisplayMemberPath = value;
        }

        public string ValueMember { get; set; }

        public int SelectedIndex
        {
            get => list.SelectedIndex;
            set => list.SelectedIndex = value;
        }

        public DataTemplate ItemTemplate
        {
            get => list.ItemTemplate;
            set => list.ItemTemplate = value;
        }

        void OnSelectedItemChanged(object item)
        {
            if (syncing)
                return;
            syncing = true;
            list.SelectedItem = item;
            EditValue = item == null ? null : LookUpEditBase.Member(item, ValueMember);
            syncing = false;
        }

        protected override void OnEditValueChanged(object oldValue, object newValue)
        {
            if (!syncing)
            {
                syncing = true;
                var item = list.Items.Cast<object>().FirstOrDefault(i => Equals(LookUpEditBase.Member(i, ValueMember), newValue));
                list.SelectedItem = item;
                SelectedItem = item;
                syncing = false;
            }
            base.OnEditValueChanged(oldValue, newValue);
        }
    }

    /// <summary>
    /// Shows an image: Source, or an EditValue that is an ImageSource or image bytes.
    /// </summary>
    public class ImageEdit : BaseEdit
    {
        readonly Image image = new() { Stretch = Stretch.Uniform };

        public ImageEdit()
        {
            Content = image;
        }

        public ImageSource Source
        {
            get => image.Source;
            set => image.Source = value;
        }

        protected override void OnEditValueChanged(object oldValue, object newValue)
        {
            image.Source = newValue switch
            {
                ImageSource source => source,
                byte[] bytes when bytes.Length > 0 => Load(bytes),
                _ => null
            };
            base.OnEditValueChanged(oldValue, newValue);
        }

        static ImageSource Load(byte[] bytes)
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = new System.IO.MemoryStream(bytes);
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }
    }
}
