using System;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;

namespace Cards.Services
{
    public abstract class SyncQueryService<T>: QueryService<T>
    {
        private GroupSync _groupsync;
        private ISyncService _sig;

        protected abstract GroupSync GetGroupSync();

        public SyncQueryService
        (
            ITokenProviderFactory factory,
            ILocator loc
        ) : base(factory, loc)
        {
            Initializing = RegisterForUpdates();
        }

        protected async Task DeleteRegistrations()
        {
            if (_groupsync != null)
                await LeaveGroup(_groupsync);
        }

        protected async Task RegisterForUpdates()
        {
            _groupsync = GetGroupSync();

            await JoinGroup(_groupsync);
        }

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
            if (_sig == null)
            {
                _sig = Locator.Current.Resolve<ISyncService>();
            }
            await _sig.Initializing;
            return _sig;
        }

        
    }
}
