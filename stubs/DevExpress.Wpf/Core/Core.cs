// Stand-in for DevExpress.Xpf.Core members (DevExpress WPF core): EditorShowMode, DXMessageBox (the WPF
// MessageBox), ApplicationThemeHelper/Theme (theme names only; the stand-in controls have one look) and
// DropDownButton (a button that opens its PopupContent).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace DevExpress.Xpf.Core
{
    public enum EditorShowMode
    {
        Default,
        MouseDown,
        MouseDownFocused,
        MouseUp,
        MouseUpFocused
    }

    public static class DXMessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) => MessageBox.Show(messageBoxText);

        public static MessageBoxResult Show(string messageBoxText, string caption) => MessageBox.Show(messageBoxText, caption);

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button) =>
            MessageBox.Show(messageBoxText, caption, button);

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon) =>
            MessageBox.Show(messageBoxText, caption, button, icon);

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon) =>
            MessageBox.Show(owner, messageBoxText, caption, button, icon);
    }

    public class Theme
    {
        Theme(string name) => Name = name;

        public string Name { get; }

        /// <summary>
        /// Only this one theme is defined in this stub, and it carries just a name; the DevExpress
        /// Theme class offers many themes.
        /// </summary>
        public static Theme Office2019Colorful { get; } = new("Office2019Colorful");
    }

    /// <summary>Holds the chosen theme name; the stand-in controls draw with the system look whatever it is.</summary>
    public static class ApplicationThemeHelper
    {
        public static string ApplicationThemeName { get; set; }
    }

    public class DropDownButton : ContentControl
    {
        readonly Popup popup = new() { StaysOpen = false, Placement = PlacementMode.Bottom };
        readonly ContentPresenter content = new();

        public DropDownButton()
        {
            var button = new ToggleButton { HorizontalContentAlignment = HorizontalAlignment.Stretch };
            var dock = new DockPanel();
            var arrow = new TextBlock { Text = "▾", Margin = new Thickness(4, 0, 0, 0) };
            DockPanel.SetDock(arrow, Dock.Right);
            dock.Children.Add(arrow);
            content.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(Content)) { Source = this });
            dock.Children.Add(content);
            button.Content = dock;
            button.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(IsPopupOpen)) { Source = this, Mode = BindingMode.TwoWay });
            popup.PlacementTarget = button;
            popup.SetBinding(Popup.IsOpenProperty, new Binding(nameof(IsPopupOpen)) { Source = this, Mode = BindingMode.TwoWay });
            var grid = new System.Windows.Controls.Grid();
            grid.Children.Add(button);
            grid.Children.Add(popup);
            // The button, arrow and popup are built in code and Template is cleared, so this stub
            // has no template that a theme or style could replace, unlike the DevExpress
            // DropDownButton.
            Template = null;
            AddVisualChild(grid);
            AddLogicalChild(grid);
            root = grid;
        }

        readonly System.Windows.Controls.Grid root;

        protected override int VisualChildrenCount => 1;
        protected override System.Windows.Media.Visual GetVisualChild(int index) => root;

        protected override Size MeasureOverride(Size constraint)
        {
            root.Measure(constraint);
            return root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        public static readonly DependencyProperty PopupContentProperty = DependencyProperty.Register(nameof(PopupContent), typeof(object),
            typeof(DropDownButton), new PropertyMetadata(null, (d, e) => ((DropDownButton)d).popup.Child = e.NewValue as UIElement
                ?? (e.NewValue == null ? null : new ContentPresenter { Content = e.NewValue })));

        public object PopupContent
        {
            get => GetValue(PopupContentProperty);
            set => SetValue(PopupContentProperty, value);
        }

        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register(nameof(IsPopupOpen), typeof(bool),
            typeof(DropDownButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool IsPopupOpen
        {
            get => (bool)GetValue(IsPopupOpenProperty);
            set => SetValue(IsPopupOpenProperty, value);
        }
    }
}
