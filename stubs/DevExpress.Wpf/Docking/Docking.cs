// Stand-in for DevExpress.Xpf.Docking (DevExpress WPF docking): a layout of groups whose DocumentGroup shows its
// DocumentPanels as closable tabs; closing asks DockItemClosing first.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using DevExpress.Xpf.Docking.Base;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/docking", "DevExpress.Xpf.Docking")]
[assembly: XmlnsPrefix("http://schemas.devexpress.com/winfx/2008/xaml/docking", "dxdo")]

namespace DevExpress.Xpf.Docking
{
    /// <summary>
    /// Holds the layout (its content) and decides whether an item may close.
    /// </summary>
    [ContentProperty(nameof(LayoutRoot))]
    public class DockLayoutManager : ContentControl
    {
        public LayoutGroup LayoutRoot
        {
            get => Content as LayoutGroup;
            set => Content = value;
        }

        public event ItemCancelEventHandler DockItemClosing;

        /// <summary>Closes the item unless a DockItemClosing handler cancels.</summary>
        public bool Close(BaseLayoutItem item)
        {
            var args = new ItemCancelEventArgs(item);
            DockItemClosing?.Invoke(this, args);
            if (args.Cancel)
                return false;
            if (ItemsControl.ItemsControlFromItemContainer(item) is ItemsControl group)
            {
                if (group.ItemsSource == null)
                    group.Items.Remove(item);
                else if (group.ItemsSource is IList list && !list.IsReadOnly && list.Contains(item))
                    list.Remove(item);
            }
            return true;
        }
    }

    /// <summary>
    /// A group of layout items, filling its space one over another.
    /// </summary>
    public class LayoutGroup : ItemsControl
    {
        public LayoutGroup()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(System.Windows.Controls.Grid)));
        }

        public object Caption { get; set; }
    }

    /// <summary>
    /// A layout item shown as a tab: TabCaption is its header, with a close button when ShowCloseButton is set.
    /// </summary>
    public class BaseLayoutItem : TabItem
    {
        public static readonly DependencyProperty TabCaptionProperty = DependencyProperty.Register(nameof(TabCaption), typeof(object),
            typeof(BaseLayoutItem), new PropertyMetadata(null));

        public object TabCaption
        {
            get => GetValue(TabCaptionProperty);
            set => SetValue(TabCaptionProperty, value);
        }

        public static readonly DependencyProperty ShowCloseButtonProperty = DependencyProperty.Register(nameof(ShowCloseButton), typeof(bool),
            typeof(BaseLayoutItem), new PropertyMetadata(false));

        public bool ShowCloseButton
        {
            get => (bool)GetValue(ShowCloseButtonProperty);
            set => SetValue(ShowCloseButtonProperty, value);
        }

        public bool AllowClose { get; set; } = true;

        public bool ShowTabCaptionImage { get; set; }

        public object Caption
        {
            get => TabCaption;
            set => TabCaption = value;
        }

        /// <summary>The active item is the selected tab.</summary>
        public bool IsActive
        {
            get => IsSelected;
            set
            {
                IsSelected = value;
                if (value)
                    Focus();
            }
        }

        public BaseLayoutItem()
        {
            var caption = new ContentPresenter { VerticalAlignment = VerticalAlignment.Center };
            caption.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(TabCaption)) { Source = this });
            var close = new Button { Content = "×", Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(3, 0, 3, 0), Focusable = false };
            close.SetBinding(VisibilityProperty, new Binding(nameof(ShowCloseButton)) { Source = this, Converter = new BooleanToVisibilityConverter() });
            close.Click += (_, e) =>
            {
                e.Handled = true;
                if (AllowClose)
                    Manager()?.Close(this);
            };
            var header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(caption);
            header.Children.Add(close);
            Header = header;
        }

        DockLayoutManager Manager()
        {
            DependencyObject d = this;
            while (d != null && d is not DockLayoutManager)
                d = LogicalTreeHelper.GetParent(d) ?? System.Windows.Media.VisualTreeHelper.GetParent(d);
            return d as DockLayoutManager;
        }
    }

    public class LayoutPanel : BaseLayoutItem
    {
    }

    public class DocumentPanel : LayoutPanel
    {
    }

    /// <summary>
    /// Shows its DocumentPanels as tabs.
    /// </summary>
    public class DocumentGroup : TabControl
    {
        public object Caption { get; set; }
    }
}

namespace DevExpress.Xpf.Docking.Base
{
    public delegate void ItemCancelEventHandler(object sender, ItemCancelEventArgs e);

    public class ItemCancelEventArgs : RoutedEventArgs
    {
        public ItemCancelEventArgs(BaseLayoutItem item) => Item = item;

        public BaseLayoutItem Item { get; }
        public bool Cancel { get; set; }
    }
}

namespace DevExpress.Xpf.Docking.VisualElements
{
    /// <summary>Imported with using static; none of its members are called.</summary>
    public class GroupLayoutElement
    {
    }
}
