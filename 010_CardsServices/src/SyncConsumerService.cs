using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;
using Calteto.Documents;


namespace Cards.Services
{
    // Syncs services with shared collections of other computers connected to the same messaging queue
    public class SyncConsumerService : QueryService
    {
        public Task Initializing { get; init; }

        ISyncService _sig;

        public SyncConsumerService(ITokenProviderFactory factory, ILocator loc, bool standardScope = true) : base(factory, loc, standardScope)
        {
        }
        /// <summary>
        /// Joins a live-update group so this service receives changes that other computers make to
        /// that data.
        /// </summary>
        protected async Task JoinGroup(GroupSync gs)
        {
            var sync = await SignalR();

            await sync.RegisterUpdatesFor(gs);
        }
        // Leaving the named group ensures that we don't get unnecessary updates
        protected async Task LeaveGroup(GroupSync gs)
        {
            var sync = await SignalR();

            await sync.RemoveGroupRegistration(gs);
        }
        // Services share the one sync connection resolved from the locator.  The first request
        // waits for it to finish initializing; later requests return it immediately.
        protected async Task<ISyncService> SignalR()
        {
            // The null check and the assignment are not locked, so two calls arriving together can
            // both resolve and wait; each still gets a usable connection.
            if (_sig == null)
            {
                _sig = Locator.Resolve<ISyncService>();
                await _sig.Initializing;
            }
            return _sig;
        }
    }
}
