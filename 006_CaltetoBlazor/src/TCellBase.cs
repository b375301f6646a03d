/*
 * A grid cell component that binds one row item to one column and reacts to the column's
 * broadcasts. On each parameter set it registers with its cascaded row, copies the column's
 * read-only flag and resubscribes to the column's activation, current-item, state-change and
 * property-change streams. The previous subscription is disposed first so repeated renders don't
 * stack handlers, and Dispose releases all four. Edit state lives in a lazily created ICellContext
 * that derived cells can replace through GetContext. Activation, editing and click handling are
 * empty virtual hooks that derived cells fill in.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Threading.Tasks;
using Calteto.Blazor.Tools;

namespace Calteto.Blazor
{
    public class TCellBase : TEditComponentBase, ITCell, IDisposable
    {
        protected ElementReference container;
        [CascadingParameter]
        public IViewRow Row { get; set; }

        [Parameter]
        [EditorRequired]
        public TEditColumn Column { get; set; }

        private ICellContext _context;

        [Inject]
        public CaltetoJsInterop jsi { get; set; }

        public object Item => Row?.Item;

        private IDisposable _activationWatcher;
        private IDisposable _currentWatcher;
        private IDisposable _stateChangeWatcher;
        private IDisposable _propertyWatcher;

        public virtual void Dispose()
        {
            _activationWatcher?.Dispose();
            _activationWatcher = null;
            _currentWatcher?.Dispose();
            _currentWatcher = null;
            _stateChangeWatcher?.Dispose();
            _stateChangeWatcher = null;
            _propertyWatcher?.Dispose();
            _propertyWatcher = null;
        }

        public virtual async Task<bool> FocusedWithin()
        {
            // Waits for any pending state change from the base component before asking the
            // browser, through JS interop, whether focus is inside the container element.
            await ChangingState;

            return await jsi.FocusedWithin(container);
        }

        public virtual void EndEdit(bool commit)
        {
            // With commit set, the context's pending value is written through before the editor is
            // torn down; with commit false no commit is made.
            if (commit) Context.CommitValue();
            DeactivateEditor();
        }

        protected virtual void DeactivateEditor()
        {

        }

        protected virtual void keypressed(KeyboardEventArgs a)
        {
        }

        internal string textalign => Column.TextAlign;

        internal double columnwidth => Column.Width;

        protected virtual void  ReceiveStateChangeRequest(object obj)
        {
            // A matching item reloads the context's value from the model before re-rendering, so
            // changes made elsewhere appear. A null item is a broadcast that re-renders the cell
            // without reloading its value.
            if (obj.DefaultEquals(Item))
            {
                Context.Value = Column.GetValue(Item);
                RequestStateChange();
            }
            else if (obj == null) RequestStateChange();
        }

        /// <summary>
        /// Created on first access and then reused for the cell's lifetime.
        /// </summary>
        public ICellContext Context => _context ?? (_context = GetContext());

        public virtual ICellContext GetContext() => new CellContext(this, Column);

        protected virtual string Class { get; }

        public virtual bool IsReadOnly { get; set; }

        protected override void  OnParametersSet()
        {
            base.OnParametersSet();

            // This runs on every parameter set, so the row is handed this cell again on each
            // re-render.
            Row?.AddCell(this);

            // Read-only is reset from the column here, so a value assigned directly is overwritten
            // on the next parameter set.
            IsReadOnly = Column.IsReadOnly;

            _activationWatcher?.Dispose();
            _activationWatcher = Column.ActivateRequest.Subscribe(ReceiveActivationRequest);
            _currentWatcher?.Dispose();
            _currentWatcher = Column.CurrentRequest.Subscribe(ReceiveCurrentRequest);
            _stateChangeWatcher?.Dispose();
            _stateChangeWatcher = Column.StateChangeRequest.Subscribe(ReceiveStateChangeRequest);
            _propertyWatcher?.Dispose();
            _propertyWatcher = Column.PropertyChanged.Subscribe(ReceivePropertyChange);
        }

        private void ReceiveCurrentRequest((object item, bool active) data)
        {
            // The item in the message is not checked. When the column ends editing, every cell of
            // that column that is editing commits its value.
            if (!data.active && IsEditing)
            {
                EndEdit(true);
            }
        }

        private void ReceivePropertyChange((object source, string prop) e)
        {
            if (e.prop == "Width") RequestStateChange();
        }

        public virtual void UpdateState(object item)
        {

        }

        private void ReceiveActivationRequest((object item, string prop) data)
        { 
            // Only the cell whose row item matches, and whose column's property equals the
            // requested property, opens its editor.
            if (Item.DefaultEquals(data.item) && data.prop == Column.Property) ActivateEditor();
        }

        public virtual async Task ActivateEditor() => await Task.FromResult(0);

        protected virtual async Task cellclicked(MouseEventArgs args)
        { 
            await Task.FromResult(0);
        }

        protected RenderFragment<ICellContext> CellContent { get; set; }

        public virtual bool IsEditing { get; protected set; }

    }
}
