/*
 * A focusable wrapper that shows Content and, below it, DropdownContent, whose visibility follows
 * IsOpen through the "tvisible" CSS class. Focus, blur and key events on the wrapper are forwarded
 * to the OnFocus, OnBlur and OnKeyDown callbacks. The dropdown closes on Escape when CloseOnEscape
 * is set, and on blur once focus has left the whole wrapper. Both content fragments receive
 * Context.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor.Utilities;
using System.Threading.Tasks;
using System.Linq.Expressions;

namespace Calteto.Blazor
{
    public partial class TEditDropdown : ComponentBase, IAsyncDisposable
    {
        [Parameter]
        public ICellContext Context { get; set; }

        [Parameter]
        public RenderFragment<ICellContext> Content { get; set; }

        [Parameter]
        public RenderFragment<ICellContext> DropdownContent { get; set; }

        [Parameter]
        public bool CloseOnEscape { get; set; } = true;

        [Inject]
        public CaltetoJsInterop jsi { get; set; }

        /// <summary>
        /// Each instance gets its own values, and id1 becomes the wrapper element's id.
        /// </summary>
        private string id1 = Guid.NewGuid().ToString();
        private string id2 = Guid.NewGuid().ToString();

        public ElementReference? ERef { get => elemref; }
        protected ElementReference? elemref;

        private FocusWatcher watcher;

        [Parameter]
        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                // Setting the current value again does nothing, which avoids an extra render. A
                // real change re-renders.
                if (isOpen == value) return;

                isOpen = value;
                StateHasChanged();
            }
        }

        public async Task<bool> FocusedWithin()
        {
            // Asks the browser-side helper whether focus is inside the wrapper element. The
            // reference is null until the first render captures it.
            return await jsi.FocusedWithin(elemref);
        }

        public void Open()
        {
            IsOpen = true;

            StateHasChanged();
        }

        /// <summary>
        /// Closes this dialog (if open)
        /// </summary>
        public void Close()
        {
            IsOpen = false;
            StateHasChanged();
        }

        public void LostFocus()
        {
            IsOpen = false;
            StateHasChanged();
        }

        private bool isOpen;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
        }

        [Parameter]
        public EventCallback<bool> IsOpenChanged { get; set; }

        private string DropDownClass
        {
            get
            {
                // With IsOpen true this builds "teditdropdown-dropdown tvisible"; otherwise it
                // builds only the first class.
                var builder = new CssBuilder();

                builder = builder.AddClass("teditdropdown-dropdown");

                builder = builder.AddClass("tvisible", IsOpen);

                return builder.Build();
            }
        }

        private void dofocus(FocusEventArgs e)
        {
            OnFocus.InvokeAsync(e);
        }

        private async Task doblur(FocusEventArgs e)
        {
            // Closes only when focus is no longer anywhere inside the wrapper. OnBlur is raised in
            // both cases.
            if (!await FocusedWithin())
            {
                IsOpen = false;
                StateHasChanged();
            }

            await OnBlur.InvokeAsync(e);
        }

        private void dokeydown(KeyboardEventArgs e)
        {
            // Escape closes the popup when allowed, and the key is forwarded to OnKeyDown in every
            // case.
            if (e.Key == "Escape" && CloseOnEscape)
            {
                IsOpen = false;
                StateHasChanged();
            }

            OnKeyDown.InvokeAsync(e);
        }

        [Parameter]
        public EventCallback<FocusEventArgs> OnFocus { get; set; }

        [Parameter]
        public EventCallback<FocusEventArgs> OnBlur { get; set; }

        [Parameter]
        public EventCallback<KeyboardEventArgs> OnKeyDown { get; set; }

        public async ValueTask DisposeAsync()
        {
        }
    }
}
