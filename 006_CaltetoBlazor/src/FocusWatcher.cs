/*
 * Links a browser-side lost-focus watch on a set of element ids to a .NET callback. StartWatcher
 * passes JavaScript a reference to this object along with the ids, and stores the watcher id it
 * gets back. The script later calls LostFocus, which raises OnLostFocus. StopWatcher, also run by
 * DisposeAsync, passes that id back to unregister the watch.
 */
using System;
using System.Threading.Tasks;
using Microsoft.JSInterop;

namespace Calteto.Blazor
{
    public class FocusWatcher : IAsyncDisposable
    {
        private string[] ids;
        private IJSRuntime js;
        /// <summary>
        /// Zero means no watch has been registered yet. StartWatcher registers only while it is
        /// zero, so calling it again does not create a second watch.
        /// </summary>
        private int watcherid = 0;

        public FocusWatcher(IJSRuntime js, params string[] ids)
        {
            this.ids = ids;
            this.js = js;
        }

        public Action OnLostFocus { get; set; }

        public async ValueTask DisposeAsync()
        {
            await StopWatcher();
        }

        [JSInvokable]
        public void LostFocus()
        {
            OnLostFocus?.Invoke();
        }

        public async Task StartWatcher()
        {
            if (watcherid == 0)
            {
                var dn = DotNetObjectReference.Create(this);
                var watcher = await js.InvokeAsync<int>("Dorririo.editGridInterop.watchLostFocus", dn, ids);
                watcherid = watcher;
            }
        }

        public async Task StopWatcher()
        {
            if (watcherid > 0)
            {
                await js.InvokeVoidAsync("Dorririo.editGridInterop.unwatchLostFocus", watcherid);
            }
        }
    }
}
