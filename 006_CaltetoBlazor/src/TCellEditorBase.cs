/*
 * Base for in-cell editor components; it forwards DOM input, key, change, blur and focus events to
 * the cell's ICellContext, which holds the edit state. Typed input is kept as TempValue until the
 * context commits it. After the first render the context focuses the editor's element.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Calteto.Blazor
{
    public class TCellEditorBase : ComponentBase
    {
        [Inject]
        public CaltetoJsInterop jsi { get; set; }

        [Parameter]
        public bool DisableBlur { get; set; }

        protected ElementReference? elemref;
        protected TEditorBase _cref;
        private ComponentBase _compref;

        /// <summary>
        /// Uses the editor's own reference first, then a nested TEditorBase's. When both are null,
        /// no focus or activation happens.
        /// </summary>
        public virtual ElementReference? ERef => elemref ?? _cref?.ERef;

        [Parameter]
        public ICellContext Context { get => context; set => context = value; }

        private ICellContext context;

        protected virtual void input(ChangeEventArgs e)
        {
            // Stores keystrokes as a temporary value only; the model is not changed here.
            Context.TempValue = e.Value;
        }

        protected virtual void keydown(KeyboardEventArgs e)
        {
            Context.keydown(e);
        }

        protected virtual void HandleValueChanged(ChangeEventArgs e)
        {
            HandleValueChanged(e.Value);
        }

        protected virtual void HandleValueChanged(object val)
        {
            Context.HandleValueChanged(val);
        }

        protected virtual async Task blurred(FocusEventArgs e)
        {
            Context.blurred(e);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                if (ERef is ElementReference er)
                    await Context.Focus(er);
            }
        }

        protected virtual async Task focus(FocusEventArgs e)
        {
            if (ERef is ElementReference er)
                await Context.Activate(er);
        }


    }

}
