/*
 * Loads vendor documents from the service, caches them, and keeps a subscription to the "Vendors"
 * update group scoped by company id. The constructor starts joining the group and exposes that
 * task as Initializing.
 */
using Cards.Documents;
using Cards.Documents.Authorization;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Services;

public class VendorFunctionService : SyncConsumerService, IProspectService<vender>
{
    private static readonly string GetVendorsConnection = BaseURL + @"GetVendors";
    private static readonly string VendorConnection = BaseURL + @"Vendor";

    private ITypeCache<vender> _vendorCache;
    public DateTime? stamp;
    /// <summary>
    /// RegisterForUpdates runs synchronously up to its first await, so vendorUpdates is set before
    /// this call returns.
    /// </summary>
    public VendorFunctionService(ITokenProviderFactory factory, ITypeCache<vender> vendorCache, ILocator loc) : base(factory, loc, true)
    {
        // _vendorCache is assigned after this line, so it is not yet set while RegisterForUpdates
        // runs its synchronous part.
        Initializing = RegisterForUpdates();
        _vendorCache = vendorCache;
    }
    public async Task<IEnumerable<vender>> LoadAll()
    {
        return await GetManyAsync<vender>(GetVendorsConnection);
    }

    public async Task<vender> Load(string vendorId)
    {
        var connection = $@"{VendorConnection}/{vendorId}";
        return await GetAsync<vender>(connection);
    }

    /// <summary>
    /// Stores every downloaded vendor in the ITypeCache&lt;vender&gt; resolved from
    /// AutoLocator.Current, not in _vendorCache. stamp records the UTC time before the download
    /// starts.
    /// </summary>
    public async Task LoadAllIntoCache()
    {
        ITypeCache<vender> cache;

        stamp = DateTime.UtcNow;
        var x = await GetManyAsync<vender>(GetVendorsConnection);
        cache = AutoLocator.Current.Resolve<ITypeCache<vender>>();
        foreach (var v in x)
        {
            cache.StoreItem(v);
        }
    }

    /// <summary>
    /// Leaves the group stored in vendorUpdates, which the constructor set through
    /// RegisterForUpdates.
    /// </summary>
    protected async Task DeleteRegistrations()
    {
        await LeaveGroup(vendorUpdates);
    }

    private GroupSync vendorUpdates;
    protected async Task RegisterForUpdates()
    {
        vendorUpdates = new GroupSync
        {
            GroupName = "Vendors",
            IncludeCompanyId = true
        };
        await JoinGroup(vendorUpdates);
    }

    /// <summary>
    /// Fetches one vendor by id and stores it in the injected cache, returning the value StoreItem
    /// gives back.
    /// </summary>
    public async Task<vender> LoadCache(string id)
    {
        var r = await Load(id);
        return _vendorCache.StoreItem(r);
    }
}
