// Stand-in for DevExpress.Xpf.Grid.GridViewBase and TableView (DevExpress WPF grid): the editing side of a
// GridControl (show, post and commit editors, their events, moving between cells).
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;

namespace DevExpress.Xpf.Grid
{
    public class GridViewBase : Control
    {
        BaseEdit activeEditor;
        GridColumn activeColumn;
        int activeRowHandle = -1;
        object activeRow;
        object activeValue;

        /// <summary>The grid the view belongs to.</summary>
        public GridControl DataControl { get; private set; }

        public GridControl Grid => DataControl;

        DataGrid DataGrid => DataControl?.dataGrid;

        public bool IsEditing { get; private set; }

        /// <summary>MouseDown opens the editor on the first click into a cell.</summary>
        public EditorShowMode EditorShowMode { get; set; }

        public int FocusedRowHandle => DataControl?.GetRowHandle(DataGrid?.CurrentItem) ?? -1;

        public event EditorEventHandler ShownEditor;
        public event EditorEventHandler HiddenEditor;
        public event CellValueChangedEventHandler CellValueChanged;
        public event RowEventHandler RowUpdated;

        internal void Attach(GridControl grid)
        {
            DataControl = grid;
            var dg = grid.dataGrid;
            dg.BeginningEdit += OnBeginningEdit;
            dg.CellEditEnding += OnCellEditEnding;
            dg.RowEditEnding += OnRowEditEnding;
            dg.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
        }

        internal void Detach()
        {
            var dg = DataGrid;
            if (dg != null)
            {
                dg.BeginningEdit -= OnBeginningEdit;
                dg.CellEditEnding -= OnCellEditEnding;
                dg.RowEditEnding -= OnRowEditEnding;
                dg.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
            }
            DataControl = null;
        }

        void OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e) => IsEditing = true;

        void OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            IsEditing = false;
            var editor = activeEditor;
            if (editor == null)
                return;
            if (e.EditAction == DataGridEditAction.Commit)
                PostEditor();
            editor.EditValueChanged -= OnEditorValueChanged;
            activeEditor = null;
            HiddenEditor?.Invoke(this, new EditorEventArgs(activeColumn, editor, activeRowHandle));
        }

        void OnRowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            if (e.EditAction != DataGridEditAction.Commit)
                return;
            var row = e.Row.Item;
            Dispatcher.BeginInvoke(new Action(() => RowUpdated?.Invoke(this, new RowEventArgs(DataControl?.GetRowHandle(row) ?? -1, row))));
        }

        void OnPreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only MouseDown is acted on here; any other EditorShowMode leaves opening the editor
            // to the WPF DataGrid's own click handling, while DevExpress gives each of its modes
            // its own behaviour.
            if (EditorShowMode != EditorShowMode.MouseDown || IsEditing)
                return;
            var cell = FindCell(e.OriginalSource as DependencyObject);
            if (cell == null || cell.IsEditing || cell.IsReadOnly)
                return;
            cell.Focus();
            DataGrid.CurrentCell = new DataGridCellInfo(cell);
            DataGrid.BeginEdit();
        }

        static DataGridCell FindCell(DependencyObject d)
        {
            while (d != null && d is not DataGridCell)
                d = System.Windows.Media.VisualTreeHelper.GetParent(d);
            return d as DataGridCell;
        }

        internal void EditorShown(GridColumn column, BaseEdit editor, int rowHandle, object row)
        {
            activeEditor = editor;
            activeColumn = column;
            activeRowHandle = rowHandle;
            activeRow = row;
            activeValue = editor.EditValue;
            editor.EditValueChanged -= OnEditorValueChanged;
            editor.EditValueChanged += OnEditorValueChanged;
            ShownEditor?.Invoke(this, new EditorEventArgs(column, editor, rowHandle));
        }

        void OnEditorValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Every change the editor reports is posted to the row at once and raised as
            // CellValueChanged, while DevExpress posts when the editor closes or PostEditor is
            // called, unless immediate posting is on, and reports the changes in between through
            // CellValueChanging.
            PostEditor();
            var old = activeValue;
            activeValue = e.NewValue;
            CellValueChanged?.Invoke(this, new CellValueChangedEventArgs(activeRowHandle, activeRow, activeColumn, e.NewValue, old));
        }

        /// <summary>Writes the open editor's value to the row, leaving the editor open.</summary>
        public void PostEditor() =>
            System.Windows.Data.BindingOperations.GetBindingExpression(activeEditor ?? new BaseEdit(), BaseEdit.EditValueProperty)?.UpdateSource();

        /// <summary>Opens the editor of the current cell.</summary>
        public void ShowEditor()
        {
            var dg = DataGrid;
            if (dg == null)
                return;
            if (!dg.CurrentCell.IsValid && dg.CurrentItem != null && dg.Columns.Count > 0)
                dg.CurrentCell = new DataGridCellInfo(dg.CurrentItem, dg.Columns[0]);
            dg.Focus();
            dg.BeginEdit();
        }

        /// <summary>Closes the editor and commits the row.</summary>
        public void CommitEditing() => DataGrid?.CommitEdit(DataGridEditingUnit.Row, true);

        public void ScrollIntoView(object row)
        {
            if (row != null)
                DataGrid?.ScrollIntoView(row);
        }

        /// <summary>The cell to the right, or the first cell of the next row.</summary>
        public void MoveNextCell()
        {
            var dg = DataGrid;
            if (dg == null || dg.Columns.Count == 0 || dg.CurrentItem == null)
                return;
            var col = dg.CurrentColumn == null ? -1 : dg.Columns.IndexOf(dg.CurrentColumn);
            var row = dg.Items.IndexOf(dg.CurrentItem);
            if (col + 1 < dg.Columns.Count)
                dg.CurrentCell = new DataGridCellInfo(dg.CurrentItem, dg.Columns[col + 1]);
            else if (row + 1 < dg.Items.Count)
                dg.CurrentCell = new DataGridCellInfo(dg.Items[row + 1], dg.Columns[0]);
        }
    }

    public class TableView : GridViewBase
    {
    }
}
