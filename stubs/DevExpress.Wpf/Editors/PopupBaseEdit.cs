// Stand-in for DevExpress.Xpf.Editors.PopupBaseEdit (DevExpress WPF editors): a text editor with a drop-down
// button and a Popup below it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace DevExpress.Xpf.Editors
{
    public class PopupBaseEdit : ButtonEdit
    {
        readonly Popup popup;

        static readonly DependencyProperty PopupOwnerEditProperty = DependencyProperty.RegisterAttached("PopupOwnerEdit",
            typeof(PopupBaseEdit), typeof(PopupBaseEdit), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public PopupBaseEdit()
        {
            var button = new ToggleButton { Content = "▾", Width = 18, Focusable = false };
            button.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(IsPopupOpen)) { Source = this, Mode = BindingMode.TwoWay });
            popup = new Popup { PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false };
            popup.SetValue(PopupOwnerEditProperty, this);
            popup.SetBinding(Popup.IsOpenProperty, new Binding(nameof(IsPopupOpen)) { Source = this, Mode = BindingMode.TwoWay });
            popup.Closed += (_, _) => PopupClosed?.Invoke(this, new ClosePopupEventArgs());
            var dock = new DockPanel();
            DockPanel.SetDock(button, Dock.Right);
            dock.Children.Add(button);
            Content = null;
            dock.Children.Add(textBox);
            var grid = new System.Windows.Controls.Grid();
            grid.Children.Add(dock);
            grid.Children.Add(popup);
            Content = grid;
        }

        // The drop-down editors keep Text and EditValue in step themselves.
        protected override void EditValueFromText(string text)
        {
        }

        protected override void TextFromEditValue(object value)
        {
        }

        /// <summary>The element shown inside the drop-down.</summary>
        protected UIElement PopupContent
        {
            get => popup.Child;
            set => popup.Child = value;
        }

        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register(nameof(IsPopupOpen),
            typeof(bool), typeof(PopupBaseEdit), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((PopupBaseEdit)d).OnIsPopupOpenChanged((bool)e.NewValue), CoerceIsPopupOpen));

        public bool IsPopupOpen
        {
            get => (bool)GetValue(IsPopupOpenProperty);
            set => SetValue(IsPopupOpenProperty, value);
        }

        static object CoerceIsPopupOpen(DependencyObject d, object value)
        {
            var edit = (PopupBaseEdit)d;
            return value is true && !edit.CanShowPopup() ? false : value;
        }

        protected virtual bool CanShowPopup() => true;

        protected virtual void OnIsPopupOpenChanged(bool isOpen)
        {
            if (isOpen)
                PopupOpened?.Invoke(this, EventArgs.Empty);
            else
                PopupClosing?.Invoke(this, new ClosingPopupEventArgs());
        }

        public void ShowPopup() => IsPopupOpen = true;

        public void ClosePopup() => IsPopupOpen = false;

        public event EventHandler PopupOpened;
        public event ClosingPopupEventHandler PopupClosing;
        public event ClosePopupEventHandler PopupClosed;

        /// <summary>
        /// The editor whose drop-down holds the element, or null when the element is not inside one.
        /// </summary>
        public static PopupBaseEdit GetPopupOwnerEdit(DependencyObject element) =>
            element?.GetValue(PopupOwnerEditProperty) as PopupBaseEdit;

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Down && (Keyboard.Modifiers & ModifierKeys.Alt) != 0)
            {
                IsPopupOpen = !IsPopupOpen;
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }
    }

    public delegate void ClosingPopupEventHandler(object sender, ClosingPopupEventArgs e);
    public delegate void ClosePopupEventHandler(object sender, ClosePopupEventArgs e);

    public class ClosingPopupEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Cancel is never read, so setting it in a PopupClosing handler does not keep the
        /// drop-down open, unlike DevExpress, where it cancels the close. Here PopupClosing is
        /// raised only after IsPopupOpen is already false.
        /// </summary>
        public bool Cancel { get; set; }
    }

    public class ClosePopupEventArgs : RoutedEventArgs
    {
    }
}
