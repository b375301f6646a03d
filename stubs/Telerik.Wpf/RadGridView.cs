// Stand-in for Telerik.Windows.Controls.RadGridView and its row and event args (Telerik UI for WPF GridView):
// a WPF DataGrid whose rows are GridViewRows, raising CellEditEnded, Deleting and DataError.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls.GridView;

[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.GridView")]

namespace Telerik.Windows.Controls
{
    public class RadGridView : DataGrid
    {
        object oldData;

        public RadGridView()
        {
            AutoGenerateColumns = true;
            PreparingCellForEdit += (_, e) => oldData = CellValue(e.Column, e.Row.Item);
            CellEditEnding += OnCellEditEnding;
            CommandManager.AddPreviewExecutedHandler(this, OnPreviewExecuted);
            AddHandler(Validation.ErrorEvent, new EventHandler<ValidationErrorEventArgs>((_, e) =>
            {
                if (e.Action == ValidationErrorEventAction.Added)
                    DataError?.Invoke(this, new DataErrorEventArgs(e.Error.Exception ?? new FormatException(e.Error.ErrorContent?.ToString())));
            }));
        }

        public event EventHandler<GridViewCellEditEndedEventArgs> CellEditEnded;
        public event EventHandler<GridViewDeletingEventArgs> Deleting;
        public event EventHandler<DataErrorEventArgs> DataError;

        /// <summary>
        /// Selects the item, scrolls to it and opens its first cell for editing. False when the item is not in the grid.
        /// </summary>
        public bool BeginEdit(object item)
        {
            if (item == null || !Items.Contains(item) || Columns.Count == 0)
                return false;
            SelectedItem = item;
            ScrollIntoView(item);
            CurrentCell = new DataGridCellInfo(item, Columns[0]);
            Focus();
            return BeginEdit();
        }

        protected override DependencyObject GetContainerForItemOverride() => new GridViewRow();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is GridViewRow;

        protected override void OnAutoGeneratingColumn(DataGridAutoGeneratingColumnEventArgs e)
        {
            if (e.Column is DataGridBoundColumn { Binding: System.Windows.Data.Binding b })
            {
                b.ValidatesOnExceptions = true;
                b.NotifyOnValidationError = true;
            }
            base.OnAutoGeneratingColumn(e);
        }

        static object CellValue(DataGridColumn column, object item)
        {
            if (column is not DataGridBoundColumn { Binding: System.Windows.Data.Binding b } || b.Path == null || item == null)
                return null;
            object value = item;
            foreach (var name in b.Path.Path.Split('.'))
                value = value?.GetType().GetProperty(name)?.GetValue(value);
            return value;
        }

        /// <summary>
        /// Unlike Telerik's RadGridView, which raises CellEditEnded while the edit is committed,
        /// this stub raises it later, from a dispatcher call queued here. It is raised for both
        /// commits and cancels. OldData is the value read by reflection when the cell was prepared
        /// for editing.
        /// </summary>
        void OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            var old = oldData;
            var action = e.EditAction == DataGridEditAction.Commit ? GridViewEditAction.Commit : GridViewEditAction.Cancel;
            var cell = e.EditingElement?.Parent as DataGridCell ?? (FrameworkElement)e.EditingElement;
            var column = e.Column;
            var item = e.Row.Item;
            // The value is read once the edit has reached the row.
            Dispatcher.BeginInvoke(new Action(() =>
                CellEditEnded?.Invoke(this, new GridViewCellEditEndedEventArgs(cell, old, CellValue(column, item), action))));
        }

        void OnPreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command != DataGrid.DeleteCommand)
                return;
            var args = new GridViewDeletingEventArgs(SelectedItems.Cast<object>().ToList());
            Deleting?.Invoke(this, args);
            if (args.Cancel)
                e.Handled = true;
        }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    public class GridViewRow : DataGridRow
    {
    }

    public enum GridViewEditAction
    {
        Commit,
        Cancel
    }

    public class GridViewCellEditEndedEventArgs : RoutedEventArgs
    {
        public GridViewCellEditEndedEventArgs(FrameworkElement cell, object oldData, object newData, GridViewEditAction editAction)
        {
            Cell = cell;
            OldData = oldData;
            NewData = newData;
            EditAction = editAction;
        }

        public FrameworkElement Cell { get; }
        public object OldData { get; }
        public object NewData { get; }
        public GridViewEditAction EditAction { get; }
    }

    public class GridViewDeletingEventArgs : EventArgs
    {
        public GridViewDeletingEventArgs(IEnumerable<object> items) => Items = items;

        public IEnumerable<object> Items { get; }
        public bool Cancel { get; set; }
    }

    public class DataErrorEventArgs : EventArgs
    {
        public DataErrorEventArgs(Exception exception) => Exception = exception;

        public Exception Exception { get; }
        public bool Handled { get; set; }
    }
}
