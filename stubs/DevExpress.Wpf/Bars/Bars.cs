// Stand-in for DevExpress.Xpf.Bars (DevExpress WPF bars): a BarManager draws its Bars as tool bars above its
// content; each link shows the BarManager item it names, and clicks raise ItemClick.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/bars", "DevExpress.Xpf.Bars")]
[assembly: XmlnsPrefix("http://schemas.devexpress.com/winfx/2008/xaml/bars", "dxb")]

namespace DevExpress.Xpf.Bars
{
    public class BarManager : ContentControl
    {
        readonly ToolBarTray tray = new();
        readonly ContentPresenter body = new();
        readonly DockPanel root = new();

        public BarManager()
        {
            DockPanel.SetDock(tray, Dock.Top);
            root.Children.Add(tray);
            body.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(Content)) { Source = this });
            root.Children.Add(body);
            Template = null;
            AddVisualChild(root);
            // Bars are built from the Bars and Items collections as they stand at each Loaded, so
            // a bar, link or item added or removed later is not shown until the control loads
            // again. DevExpress's BarManager shows such changes as they happen.
            Loaded += (_, _) => BuildBars();
        }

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

        public ObservableCollection<Bar> Bars { get; } = new();

        public ObservableCollection<BarItem> Items { get; } = new();

        public event ItemClickEventHandler ItemClick;

        internal void RaiseItemClick(BarItem item, BarItemLink link) => ItemClick?.Invoke(this, new ItemClickEventArgs(item, link));

        void BuildBars()
        {
            tray.ToolBars.Clear();
            // Every bar that is not hidden goes into the one tray at the top, whatever its
            // ContainerType. DevExpress docks Bottom, Left and Right bars on those sides of the
            // content.
            foreach (var bar in Bars.Where(b => b.DockInfo?.ContainerType != BarContainerType.None))
            {
                var toolBar = new ToolBar { Header = bar.Caption };
                foreach (var link in bar.ItemLinks)
                {
                    var item = Items.FirstOrDefault(i => i.Name == link.BarItemName);
                    if (item != null)
                        toolBar.Items.Add(item.CreateElement(this, link));
                }
                tray.ToolBars.Add(toolBar);
            }
        }
    }

    public class Bar : DependencyObject
    {
        public string Caption { get; set; }
        public string Name { get; set; }
        public BarDockInfo DockInfo { get; set; }
        public ObservableCollection<BarItemLink> ItemLinks { get; } = new();
    }

    public enum BarContainerType
    {
        None,
        Top,
        Bottom,
        Left,
        Right
    }

    public class BarDockInfo : DependencyObject
    {
        public BarContainerType ContainerType { get; set; } = BarContainerType.Top;
    }

    public class BarItemLink : DependencyObject
    {
        public string BarItemName { get; set; }
    }

    public class BarButtonItemLink : BarItemLink
    {
    }

    public class BarCheckItemLink : BarItemLink
    {
    }

    public class BarEditItemLink : BarItemLink
    {
    }

    public abstract class BarItem : FrameworkContentElement
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(nameof(Content), typeof(object),
            typeof(BarItem), new PropertyMetadata(null));

        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public event ItemClickEventHandler ItemClick;

        internal void Click(BarManager manager, BarItemLink link)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, link));
            manager.RaiseItemClick(this, link);
        }

        internal abstract FrameworkElement CreateElement(BarManager manager, BarItemLink link);
    }

    public class BarButtonItem : BarItem
    {
        internal override FrameworkElement CreateElement(BarManager manager, BarItemLink link)
        {
            var button = new Button();
            button.SetBinding(ContentControl.ContentProperty, new Binding(nameof(Content)) { Source = this });
            button.Click += (_, _) => Click(manager, link);
            return button;
        }
    }

    public class BarCheckItem : BarItem
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(nameof(IsChecked), typeof(bool?),
            typeof(BarCheckItem), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool? IsChecked
        {
            get => (bool?)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        internal override FrameworkElement CreateElement(BarManager manager, BarItemLink link)
        {
            var button = new ToggleButton();
            button.SetBinding(ContentControl.ContentProperty, new Binding(nameof(Content)) { Source = this });
            button.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(IsChecked)) { Source = this, Mode = BindingMode.TwoWay });
            button.Click += (_, _) => Click(manager, link);
            return button;
        }
    }

    public class BarEditItem : BarItem
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(nameof(EditValue), typeof(object),
            typeof(BarEditItem), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public object EditValue
        {
            get => GetValue(EditValueProperty);
            set => SetValue(EditValueProperty, value);
        }

        internal override FrameworkElement CreateElement(BarManager manager, BarItemLink link)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            var label = new ContentPresenter { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) };
            label.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(Content)) { Source = this });
            // This stub always edits the value in a plain text box, whatever the type of
            // EditValue. DevExpress's BarEditItem picks its editor from the item's EditSettings.
            var box = new TextBox { MinWidth = 60 };
            box.SetBinding(TextBox.TextProperty, new Binding(nameof(EditValue)) { Source = this, Mode = BindingMode.TwoWay });
            panel.Children.Add(label);
            panel.Children.Add(box);
            return panel;
        }
    }

    /// <summary>A place for a list of items to pick from; it shows its content.</summary>
    public class BarItemSelector : BarItem
    {
        internal override FrameworkElement CreateElement(BarManager manager, BarItemLink link)
        {
            var label = new ContentPresenter();
            label.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(Content)) { Source = this });
            return label;
        }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : RoutedEventArgs
    {
        public ItemClickEventArgs(BarItem item, BarItemLink link)
        {
            Item = item;
            Link = link;
        }

        public BarItem Item { get; }
        public BarItemLink Link { get; }
    }
}
