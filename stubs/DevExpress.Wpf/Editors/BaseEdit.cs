// Stand-in for DevExpress.Xpf.Editors.BaseEdit, TextEditBase, TextEdit and ButtonEdit (DevExpress WPF editors):
// a plain TextBox-based editor with an EditValue.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]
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

        protected virtual void OnTextChanged(string oldText, string newText)
        {
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            if (e.OriginalSource == this)
                textBox.Focus();
        }
    }

    /// <summary>
    /// A text editor whose EditValue is its Text.
    /// </summary>
    public class TextEdit : TextEditBase
    {
        protected override void OnTextChanged(string oldText, string newText) => EditValue = newText;

        protected override void OnEditValueChanged(object oldValue, object newValue)
        {
            Text = newValue?.ToString() ?? "";
            base.OnEditValueChanged(oldValue, newValue);
        }
    }

    public class ButtonEdit : TextEdit
    {
    }
}
