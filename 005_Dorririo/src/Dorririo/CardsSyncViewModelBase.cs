/*
 * Base view model that keeps a view in step with remote sync groups and with the repository cache.
 * It resolves the sync service on first use and awaits its startup before each group call.
 * Subclasses supply registration and deregistration: registration runs whenever the view is
 * re-activated, and deregistration runs once closing is allowed. Refresh passes the time of the
 * previous refresh to a callback set through SetRefresh, so the callback can load only what
 * changed since then. Cache streams are subscribed at construction: each update goes to CacheSync,
 * and quiet periods after updates or deletes go to CacheSyncPause.
 */
using Cards.Documents;
using Cards.Micro;
using Cards.Services;
using DevExpress.Mvvm;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Calteto.Repository;

namespace DorriRio
{
    public abstract class CardsSyncViewModelBase : CardsViewModelBase
    {
        #region Class Variables

        public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1);
        private ISyncService _sig = null;
        private Func<DateTime, Task> _refreshAction = null;
        /// <summary>
        /// UTC time of the last Refresh or SetRefresh call, handed to the next refresh callback as
        /// its starting point.
        /// </summary>
        private DateTime _stamp;
        IDisposable? cacheUpdateSubscription = null;
        IDisposable? cachePause = null;
        IDisposable? cacheDelete = null;

        #endregion

        #region Constructors

        public CardsSyncViewModelBase(ILocator loc) :
            base(loc)
        {
            // Subscribing here means cache events can reach the CacheSync and CacheSyncPause
            // overrides as soon as the base constructor has run.
            WatchCache();
        }

        #endregion

        #region Methods

        protected async Task JoinGroup(GroupSync gs)
        {
            var sig = await SignalR();
            await sig.RegisterUpdatesFor(gs);
        }

        protected async Task LeaveGroup(GroupSync gs)
        {
            var sig = await SignalR();
            await sig.RemoveGroupRegistration(gs);
        }

        protected async Task<ISyncService> SignalR()
        {
            // The service is resolved once and reused; its initialization is awaited before every
            // use so group calls never reach a service that is still starting.
            if(_sig == null)
            {
                _sig = Locator.Current.Resolve<ISyncService>();
            }

            var sig = _sig;
            try
            {
                await sig.Initializing;
            }
            catch
            {
                // On a failed startup the cached service is dropped only if no other call has
                // replaced it, so the next call resolves a fresh one; the exception still reaches
                // the caller.
                if (ReferenceEquals(_sig, sig))
                    _sig = null;
                throw;
            }

            return sig;
        }

        protected abstract Task DeleteRegistrations();
        protected abstract Task RegisterForUpdates();

        protected override async Task<bool> CanCloseAsync()
        {
            if (await base.CanCloseAsync())
            {
                // Registrations are removed only after the base agrees to close, so a refused
                // close keeps the view subscribed.
                await DeleteRegistrations();

                return true;
            }

            return false;
        }

        public virtual void Refresh()
        {
            // The stamp moves forward before the callback runs. For example, with SetRefresh at
            // 10:00 and Refresh at 10:05, the callback receives 10:00 and the next refresh starts
            // from 10:05.
            var s = _stamp;
            _stamp = DateTime.UtcNow;
            var task = _refreshAction?.Invoke(s);
            if (task != null)
                Busy(task);
        }

        public void SetRefresh(Func<DateTime, Task> action)
        {
            _stamp = DateTime.UtcNow;
            _refreshAction = action;
        }

        #endregion

        #region Cache Watching

        protected void WatchCache()
        {
            // Each subscription is disposed before it is replaced, so calling WatchCache again,
            // for example after ReleaseCacheWatch, never leaves duplicate handlers.
            cacheUpdateSubscription?.Dispose();
            cacheUpdateSubscription = Repository.CacheSync.Subscribe(CacheSync);

            // throttle to stop spamming if lots of updates coming in
            cachePause?.Dispose();
            // Throttle emits only after two seconds pass with no further update, so a burst of
            // updates produces a single CacheSyncPause call.
            cachePause = Repository.CacheSync.Throttle(TimeSpan.FromSeconds(2)).Subscribe(o => CacheSyncPause());

            cacheDelete?.Dispose();
            // Deletes are throttled separately from updates but end in the same pause handler.
            cacheDelete = Repository.CacheSyncDelete.Throttle(TimeSpan.FromSeconds(2)).Subscribe(o => CacheSyncPause());
        }

        protected virtual void CacheSyncPause()
        {

        }

        protected virtual void CacheSync(object obj) { }

        protected void ReleaseCacheWatch()
        {
            cacheUpdateSubscription?.Dispose();
            cacheUpdateSubscription = null;

            cachePause?.Dispose();
            cachePause = null;

            cacheDelete?.Dispose();
            cacheDelete = null;
        }

        #endregion

        #region Overrides

        protected override void ViewChanged()
        {
            base.ViewChanged();

            // need to register for updates when the view model is re-activiated
            RegisterForUpdates();
        }

        protected virtual bool RefreshAfterSave => true;

        public async override Task Save()
        {
            await base.Save();

            if (RefreshAfterSave)
            {
                // The counter is raised only while the synchronous part of Refresh runs; any
                // asynchronous refresh work continues after it has been lowered again.
                saveCounter++;
                Refresh();
                saveCounter--;
            }
        }

        #endregion
    }
}
