using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Dorririo.UI.Components.Grid;

    /// <summary>
    /// A key gate for a grid's row editor. It arms while the grid row is in
    /// edit and disarms otherwise. Put it around the edit form.
    /// </summary>
    public class SylanexRowEditGate : ComponentBase, IAsyncDisposable
    {
        private ElementReference _root;
        private SylanexGridInterop? _interop;
        private DotNetObjectReference<SylanexRowEditGate>? _reference;
        private bool _disposed;

        /// <summary>
        /// Whether the grid row is in edit.
        /// </summary>
        [Parameter]
        public bool Editing { get; set; }

        /// <summary>
        /// Called when the caller wants the edit saved.
        /// </summary>
        [Parameter]
        public EventCallback Commit { get; set; }

        /// <summary>
        /// Called when the caller wants the edit abandoned.
        /// </summary>
        [Parameter]
        public EventCallback Cancel { get; set; }

        /// <summary>
        /// The edit form.
        /// </summary>
        [Parameter]
        public RenderFragment? ChildContent { get; set; }

        [Inject]
        private IJSRuntime JS { get; set; } = null!;

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "sylanex-row-edit-gate");
            // The captured element is what ArmAsync and DisarmAsync target, so the gate needs this
            // wrapper div to exist.
            builder.AddElementReferenceCapture(2, element => _root = element);
            builder.AddContent(3, ChildContent);
            builder.CloseElement();
        }

        /// <inheritdoc />
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // A render that lands mid-dispose must not resurrect the gate.
            if (_disposed)
            {
                return;
            }

            // Created once and reused on every render, so a rerender never builds a second interop
            // or a second reference.
            _interop ??= new SylanexGridInterop(JS);
            _reference ??= DotNetObjectReference.Create(this);

            // The gate follows Editing on every render, so flipping the parameter is enough to arm
            // or disarm it.
            if (Editing)
            {
                await _interop.ArmAsync(_root, _reference);
            }
            else
            {
                await _interop.DisarmAsync(_root);
            }
        }

        /// <summary>
        /// Called by the script when the caller wants the edit saved.
        /// </summary>
        [JSInvokable]
        public Task CommitFromRowAsync()
        {
            // A key that arrives after the row left edit, or after disposal, is dropped so Commit
            // never fires for a closed row.
            return !Editing || _disposed ? Task.CompletedTask : Commit.InvokeAsync();
        }

        /// <summary>
        /// Called by the script when the caller wants the edit abandoned.
        /// </summary>
        [JSInvokable]
        public Task CancelFromRowAsync()
        {
            // Same guard as commit: Cancel fires only while the row is in edit and the gate is
            // alive.
            return !Editing || _disposed ? Task.CompletedTask : Cancel.InvokeAsync();
        }

        /// <inheritdoc />
        public async ValueTask DisposeAsync()
        {
            // Set first so that a render still in flight does not arm the gate again.
            _disposed = true;

            try
            {
                if (_interop is not null)
                {
                    // Disarm comes before the interop is disposed, since the interop is still
                    // needed to reach the element.
                    await _interop.DisarmAsync(_root);
                    await _interop.DisposeAsync();
                }
            }
            catch (JSDisconnectedException)
            {
                // Tearing the page down already dropped the connection.
            }
            finally
            {
                // Released in finally so the reference is freed even when the connection is
                // already gone.
                _reference?.Dispose();
            }
        }
    }
