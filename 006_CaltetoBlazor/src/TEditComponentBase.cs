/*
 * Lets callers await the next render. RequestStateChange creates one pending task and triggers a
 * re-render, and OnAfterRenderAsync completes that task. Calls made before the render share the
 * same task, and Dispose completes any pending one so awaiters are released.
 */
using System;
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;

namespace Calteto.Blazor
{
    public class TEditComponentBase : ComponentBase, IDisposable
    {
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            if (_changestatesource != null)
            {
                _changestatesource.SetResult();
                _changestatesource = null;
            }
        }

        private TaskCompletionSource _changestatesource = null;

        public Task ChangingState { get; private set; } = Task.CompletedTask;

        /// <summary>
        /// Returns ChangingState, which is already complete when no render is pending.
        /// </summary>
        public Task RequestStateChange()
        {
            if (_changestatesource == null)
            {
                _changestatesource = new TaskCompletionSource();
                ChangingState = _changestatesource.Task;
                StateHasChanged();
            }

            return ChangingState;
        }

        public virtual void Dispose()
        {
            _changestatesource?.TrySetResult();
            _changestatesource = null;
        }
    }
}
