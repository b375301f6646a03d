// Stand-in for DevExpress.Xpf.Grid.GridControl (DevExpress WPF grid): a WPF DataGrid over the grid's columns,
// with the current/selected item, row handles (row positions) and the view's editing events.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid")]
[assembly: XmlnsPrefix("http://schemas.devexpress.com/winfx/2008/xaml/grid", "dxg")]

namespace DevExpress.Xpf.Grid
{
    public class GridColumnCollection : ObservableCollection<GridColumn>
    {
    }

    [ContentProperty(nameof(Columns))]
    public class GridControl : Control
    {
        internal readonly DataGrid dataGrid = new()
        {
            AutoGenerateColumns = false,
            CanUserAddRows = false,
            CanUserDeleteRows = false,
            SelectionMode = DataGridSelectionMode.Extended,
            HeadersVisibility = DataGridHeadersVisibility.Column
        };
        bool syncing;

        public GridControl()
        {
            AddVisualChild(dataGrid);
            AddLogicalChild(dataGrid);
            Columns.CollectionChanged += ColumnsChanged;
            dataGrid.SelectionChanged += (_, _) => Sync(() => SelectedItem = dataGrid.SelectedItem);
            dataGrid.CurrentCellChanged += (_, _) => Sync(() =>
            {
                CurrentItem = dataGrid.CurrentItem;
                CurrentColumn = (dataGrid.CurrentColumn as CellColumn)?.Column;
            });
            dataGrid.PreviewKeyDown += (_, e) =>
            {
                // Key handling attached to the view sees the keys first.
                var args = new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, e.Key) { RoutedEvent = Keyboard.PreviewKeyDownEvent };
                View?.RaiseEvent(args);
                e.Handled |= args.Handled;
            };
            View = new TableView();
        }

        protected override int VisualChildrenCount => 1;
        protected override Visual GetVisualChild(int index) => dataGrid;
        protected override IEnumerator LogicalChildren => new object[] { dataGrid }.Concat(Columns).GetEnumerator();

        protected override Size MeasureOverride(Size constraint)
        {
            dataGrid.Measure(constraint);
            return dataGrid.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            dataGrid.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        void Sync(Action action)
        {
            if (syncing)
                return;
            syncing = true;
            try
            {
                action();
            }
            finally
            {
                syncing = false;
            }
        }

        public GridColumnCollection Columns { get; } = new();

        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(nameof(View), typeof(GridViewBase),
            typeof(GridControl), new PropertyMetadata(null, (d, e) =>
            {
                var grid = (GridControl)d;
                (e.OldValue as GridViewBase)?.Detach();
                (e.NewValue as GridViewBase)?.Attach(grid);
            }));

        public GridViewBase View
        {
            get => (GridViewBase)GetValue(ViewProperty);
            set => SetValue(ViewProperty, value);
        }

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(object),
            typeof(GridControl), new PropertyMetadata(null, (d, e) => ((GridControl)d).OnItemsSourceChanged()));

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem), typeof(object),
            typeof(GridControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((GridControl)d).Sync(() => ((GridControl)d).dataGrid.SelectedItem = e.NewValue)));

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public static readonly DependencyProperty CurrentItemProperty = DependencyProperty.Register(nameof(CurrentItem), typeof(object),
            typeof(GridControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((GridControl)d).Sync(() => ((GridControl)d).MoveCurrent(e.NewValue, ((GridControl)d).CurrentColumn))));

        public object CurrentItem
        {
            get => GetValue(CurrentItemProperty);
            set => SetValue(CurrentItemProperty, value);
        }

        public static readonly DependencyProperty CurrentColumnProperty = DependencyProperty.Register(nameof(CurrentColumn), typeof(GridColumn),
            typeof(GridControl), new PropertyMetadata(null,
                (d, e) => ((GridControl)d).Sync(() => ((GridControl)d).MoveCurrent(((GridControl)d).CurrentItem, (GridColumn)e.NewValue))));

        public GridColumn CurrentColumn
        {
            get => (GridColumn)GetValue(CurrentColumnProperty);
            set => SetValue(CurrentColumnProperty, value);
        }

        public IList SelectedItems => dataGrid.SelectedItems;

        /// <summary>Ends the edit of the current row, keeping the entered values.</summary>
        public void CommitEdit() => dataGrid.CommitEdit(DataGridEditingUnit.Row, true);

        /// <summary>Reads the rows again from the items source.</summary>
        public void RefreshData() => dataGrid.Items.Refresh();

        public static readonly DependencyProperty AutoGenerateColumnsProperty = DependencyProperty.Register(nameof(AutoGenerateColumns),
            typeof(AutoGenerateColumnsMode), typeof(GridControl), new PropertyMetadata(AutoGenerateColumnsMode.None, (d, e) => ((GridControl)d).GenerateColumns()));

        /// <summary>Adds a column for each public property of the rows that has none yet.</summary>
        public AutoGenerateColumnsMode AutoGenerateColumns
        {
            get => (AutoGenerateColumnsMode)GetValue(AutoGenerateColumnsProperty);
            set => SetValue(AutoGenerateColumnsProperty, value);
        }

        /// <summary>
        /// The DataGrid starts in Extended mode while this property's default is None. The callback
        /// runs only when the value changes, so until another mode is set, users can select many
        /// rows. DevExpress treats None as single-row selection.
        /// </summary>
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register(nameof(SelectionMode),
            typeof(MultiSelectMode), typeof(GridControl), new PropertyMetadata(MultiSelectMode.None, (d, e) =>
            {
                var grid = ((GridControl)d).dataGrid;
                var mode = (MultiSelectMode)e.NewValue;
                grid.SelectionMode = mode == MultiSelectMode.None ? DataGridSelectionMode.Single : DataGridSelectionMode.Extended;
                grid.SelectionUnit = mode == MultiSelectMode.Cell ? DataGridSelectionUnit.CellOrRowHeader : DataGridSelectionUnit.FullRow;
            }));

        public MultiSelectMode SelectionMode
        {
            get => (MultiSelectMode)GetValue(SelectionModeProperty);
            set => SetValue(SelectionModeProperty, value);
        }

        /// <summary>Raised by grouping, which this grid does not do.</summary>
        public event RowEventHandler GroupRowExpanded;
        public event RowEventHandler GroupRowCollapsed;

        /// <summary>Every row shows, as this grid makes no groups to collapse.</summary>
        public void ExpandAllGroups()
        {
        }

        /// <summary>Raised after a new items source is shown.</summary>
        public event EventHandler ItemsSourceChanged;

        /// <summary>The row at a row handle (its position in the grid), or null.</summary>
        public object GetRow(int rowHandle) =>
            rowHandle >= 0 && rowHandle < dataGrid.Items.Count ? dataGrid.Items[rowHandle] : null;

        internal int GetRowHandle(object row) => row == null ? -1 : dataGrid.Items.IndexOf(row);

        void OnItemsSourceChanged()
        {
            // A source that is not IEnumerable gives the DataGrid no rows here. A DataTable, which
            // is an IListSource, is one such source. DevExpress's grid also binds DataTable
            // sources.
            dataGrid.ItemsSource = ItemsSource as IEnumerable;
            GenerateColumns();
            ItemsSourceChanged?.Invoke(this, EventArgs.Empty);
        }

        void GenerateColumns()
        {
            if (AutoGenerateColumns == AutoGenerateColumnsMode.None || ItemsSource is not IEnumerable items)
                return;
            var type = items.GetType().GetInterfaces().Concat(new[] { items.GetType() })
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .Select(i => i.GetGenericArguments()[0]).FirstOrDefault()
                ?? items.Cast<object>().FirstOrDefault()?.GetType();
            if (type == null)
                return;
            if (AutoGenerateColumns == AutoGenerateColumnsMode.RemoveOld)
                Columns.Clear();
            foreach (var p in type.GetProperties().Where(p => p.GetIndexParameters().Length == 0))
            {
                if (Columns.All(c => c.FieldName != p.Name))
                    Columns.Add(new GridColumn { FieldName = p.Name, ReadOnly = !p.CanWrite });
            }
        }

        void ColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (GridColumn c in e.OldItems ?? Array.Empty<GridColumn>())
            {
                c.Owner = null;
                RemoveLogicalChild(c);
            }
            foreach (GridColumn c in e.NewItems ?? Array.Empty<GridColumn>())
            {
                c.Owner = this;
                AddLogicalChild(c);
                if (!c.IsInitialized)
                {
                    c.BeginInit();
                    c.EndInit();
                }
            }
            if (e.Action == NotifyCollectionChangedAction.Reset)
                dataGrid.Columns.Clear();
            RebuildColumns();
        }

        internal void ColumnChanged(GridColumn column) => RebuildColumns();

        void RebuildColumns()
        {
            var visible = Columns.Where(c => c.Visible).ToList();
            for (int i = 0; i < Columns.Count; i++)
            {
                var c = Columns[i];
                var index = c.Visible ? visible.IndexOf(c) : -1;
                if (c.VisibleIndex != index)
                    c.SetCurrentValue(GridColumn.VisibleIndexProperty, index);
            }
            dataGrid.Columns.Clear();
            foreach (var c in visible)
                dataGrid.Columns.Add(new CellColumn(this, c));
        }

        void MoveCurrent(object row, GridColumn column)
        {
            var cellColumn = dataGrid.Columns.OfType<CellColumn>().FirstOrDefault(c => c.Column == column) ?? dataGrid.Columns.FirstOrDefault();
            if (row != null && cellColumn != null && dataGrid.Items.Contains(row))
                dataGrid.CurrentCell = new DataGridCellInfo(row, cellColumn);
        }

        internal static object ReadField(object row, string fieldName)
        {
            object value = row;
            foreach (var name in fieldName.Split('.'))
                value = value?.GetType().GetProperty(name)?.GetValue(value);
            return value;
        }

        internal static void WriteField(object row, string fieldName, object value)
        {
            var names = fieldName.Split('.');
            var target = names.Take(names.Length - 1).Aggregate(row, (o, n) => o?.GetType().GetProperty(n)?.GetValue(o));
            var prop = target?.GetType().GetProperty(names[^1]);
            if (prop == null || !prop.CanWrite)
                return;
            var type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
            if (value != null && !type.IsInstanceOfType(value))
            {
                var converter = TypeDescriptor.GetConverter(type);
                value = converter.CanConvertFrom(value.GetType()) ? converter.ConvertFrom(value) : Convert.ChangeType(value, type);
            }
            prop.SetValue(target, value);
        }

        /// <summary>
        /// A DataGrid column that draws and edits cells the way its GridColumn says.
        /// </summary>
        internal sealed class CellColumn : DataGridColumn
        {
            readonly GridControl grid;

            public CellColumn(GridControl grid, GridColumn column)
            {
                this.grid = grid;
                Column = column;
                Header = column.Header ?? column.FieldName;
                IsReadOnly = column.ReadOnly;
                if (!double.IsNaN(column.Width))
                    Width = column.Width;
            }

            public GridColumn Column { get; }

            protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
            {
                if (Column.CellTemplate != null)
                {
                    return new ContentPresenter
                    {
                        Content = new GridCellData(dataItem, grid.GetRowHandle(dataItem), Column),
                        ContentTemplate = Column.CellTemplate
                    };
                }
                var text = new TextBlock { Margin = new Thickness(2, 0, 2, 0), VerticalAlignment = VerticalAlignment.Center };
                if (!string.IsNullOrEmpty(Column.FieldName))
                {
                    text.SetBinding(TextBlock.TextProperty, new Binding(Column.FieldName)
                    {
                        Mode = BindingMode.OneWay,
                        Converter = new DisplayTextConverter(Column)
                    });
                }
                return text;
            }

            protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
            {
                var rowHandle = grid.GetRowHandle(dataItem);
                if (Column.CellEditTemplate != null)
                {
                    var data = new EditGridCellData(dataItem, rowHandle, Column);
                    var presenter = new ContentPresenter { Content = data, ContentTemplate = Column.CellEditTemplate };
                    presenter.Loaded += (_, _) =>
                    {
                        if (Column.CellEditTemplate.FindName("PART_Editor", presenter) is BaseEdit part)
                        {
                            if (BindingOperations.GetBindingExpression(part, BaseEdit.EditValueProperty) == null)
                                part.SetBinding(BaseEdit.EditValueProperty, new Binding(nameof(GridCellData.Value)) { Source = data, Mode = BindingMode.TwoWay });
                            grid.View?.EditorShown(Column, part, rowHandle, dataItem);
                        }
                    };
                    return presenter;
                }
                var editor = (Column.EditSettings ?? new TextEditSettings()).CreateEditor();
                if (!string.IsNullOrEmpty(Column.FieldName))
                {
                    editor.SetBinding(BaseEdit.EditValueProperty, new Binding(Column.FieldName)
                    {
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    });
                }
                editor.Loaded += (_, _) => grid.View?.EditorShown(Column, editor, rowHandle, dataItem);
                return editor;
            }

            protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
            {
                editingElement.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (editingElement is TextEditBase text)
                        text.EditCore.Focus();
                    else
                        editingElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                }), System.Windows.Threading.DispatcherPriority.Input);
                return null;
            }
        }

        sealed class DisplayTextConverter : IValueConverter
        {
            readonly GridColumn column;

            public DisplayTextConverter(GridColumn column) => this.column = column;

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
                column.EditSettings?.GetDisplayText(value) ?? value?.ToString() ?? "";

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
                Binding.DoNothing;
        }
    }
}
