using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Linq.Expressions;
using DorriRio.Blazor;
using DorriRio.Services;
using Cards.Services;
using Calteto.Documents;
using Calteto.Repository;
using Calteto.Services;
using Calteto.UI.Tools;
using Calteto.UI.Tools.BaseControls;
using static Calteto.UI.Tools.VisualTreeEX;
using System.Net.Http;

namespace Cards.Micro
{
    /// <summary>
    /// Base for view models that close through a two-phase handshake: CanCloseAsync decides, then
    /// Close is raised on the dispatcher at most once per close sequence.
    /// </summary>
    public abstract class CloseViewModel : PropertyChangedBase, IClose, IHaveLocator, IDisposable
    {
        private ILocator _loc = null;
        public abstract bool HasChanges { get; }

        /// <summary>
        /// Dedupe + completion-reporting state for this VM's close handshake.
        /// </summary>
        readonly CloseOnce _closeOnce = new CloseOnce();

        protected CloseViewModel(ILocator loc)
        {
            _loc = loc;
        }

        public Task<bool> RequestCloseAsync()
        {
            // Concurrent calls share one pending task, so only one save prompt opens; after a
            // successful close, further calls return true at once.
            return _closeOnce.Run(CanCloseAsync, DispatchClose);
        }

        public void Reopen()
        {
            // Bumping the epoch makes any close still queued on the dispatcher skip itself, so a
            // reopened view model is not closed by an old request.
            _closeOnce.Reset();
            OnReopen();
        }

        protected virtual void OnReopen()
        {
        }

        // Raises Close through the dispatcher. If the gate was reset in the meantime
        // (Reopen), the queued close is skipped.
        private async Task DispatchClose()
        {
            // Captured before queuing; compared again inside the queued action to detect a Reopen
            // that happened in between.
            int epoch = _closeOnce.Epoch;
            Action action = () =>
            {
                if (_closeOnce.Epoch != epoch)
                    return;
                CloseNow();
            };
            // Awaiting BeginInvoke's operation keeps the gate pending until Close has been raised
            // on the UI thread.
            await Application.Current.Dispatcher.BeginInvoke((Delegate)action, []);
        }

        public bool DiscardChanges
        {
            get { return false; }
        }

        public virtual Task<bool> RequestSaveAsync()
        {
            return Task.FromResult(true);
        }

        public virtual string DisplayName
        {
            get { return GetType().Name; }
        }


        public event Action<IClose, bool> Close;

        /// <summary>
        /// Subscribers to the <see cref="Close"/> event can still access related
        /// services in the Locator.
        /// </summary>
        /// <value>
        /// The locator.
        /// </value>
        public ILocator Locator => _loc;

        public ISystemClipboardService Clipboard => _loc.ClipboardService();


        public IErrorService ErrorService => _loc.ErrorService();

        // Raises the outer Close event, once per close sequence.
        protected virtual void CloseNow(bool success = true)
        {
            // Latch: a second CloseNow in the same epoch raises nothing, so subscribers see Close
            // once per sequence.
            if (!_closeOnce.TryRaise())
                return;
            Close?.Invoke(this, success);
        }

        // Runs before Close is raised. Returning false aborts the close.
        protected virtual async Task<bool> CanCloseAsync()
        {
            if (DiscardChanges)
            {
                return true;
            }

            // Prompts to save only when there are changes; a false result from RequestSaveAsync
            // aborts the close.
            return !this.HasChanges || await RequestSaveAsync();
        }

        public void SetLocator(ILocator locator)
        {
            _loc = locator;
        }

        public virtual void Dispose()
        {
        }
    }
}
