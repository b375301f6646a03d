using Calteto.Repository;
using Cards.Documents;

namespace Cards.Services;

/// <summary>
/// Which document types may be evicted from the shared caches. The time card and field ticket
/// boards hold their cards and tickets through cache leases while they are open, and a lease holds
/// only evictable types, so those types are evictable; they are evicted on their own, not with a
/// parent document.
/// </summary>
public static class CacheEvictionPolicy
{
    public static void Register()
    {
        CacheEviction.RegisterEvictable<timecard>();
        CacheEviction.RegisterEvictable<TimeTicket>();
        CacheEviction.RegisterEvictable<RemoteTimeTicket>();
    }
}
