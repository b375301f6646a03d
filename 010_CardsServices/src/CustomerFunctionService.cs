/*
 * Loads customer documents from the service, fills a shared customer cache and merges one customer
 * into another. Merging first saves the combined customer, then repoints the bids, jobs and
 * shippers that still reference the old customer. GetGroupSync joins the "Customers" update group,
 * scoped by company id.
 */
using Cards.Documents;
using Cards.Documents.Authorization;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DynamicData;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Services;

public class CustomerFunctionService : SyncQueryService<customer>, IProspectService<customer>
{
    private static readonly string GetCustomersConnection = BaseURL + @"GetCustomers";
    private static readonly string CustomerConnection = BaseURL + @"Customer";

    private ITypeCache<customer> _customerCache;
    /// <summary>
    /// UTC time of the latest CacheLoadAll, set before the download starts.
    /// </summary>
    public DateTime? stamp;
    public CustomerFunctionService(ITokenProviderFactory factory, ITypeCache<customer> cache, ILocator loc) : base(factory, loc)
    {
        _customerCache = cache;
    }

    public async Task<IEnumerable<customer>> LoadAll()
    {
        return await GetManyAsync<customer>(GetCustomersConnection);
    }

    public async Task<customer> Load(string customerId)
    {
        var connection = $@"{CustomerConnection}/{customerId}";
        return await GetAsync<customer>(connection);
    }


    /// <summary>
    /// Downloads every customer, stores each one in the injected cache, and returns that cache.
    /// </summary>
    public async Task<ITypeCache<customer>> CacheLoadAll()
    {
        IEnumerable<customer> x;

        stamp = DateTime.UtcNow;
        x = await GetManyAsync<customer>(GetCustomersConnection);
        // An exception from StoreItem ends the loop and is swallowed. The cache is still returned
        // and holds only the customers stored before the failure.
        try
        {
            foreach (var c in x)
            {
                _customerCache.StoreItem(c);
            }
        }
        catch (System.Exception e)
        {
            var q = e.ToString();
        }

        return _customerCache;
    }

    public async Task LoadAllIntoCache()
    {
        await CacheLoadAll();
    }

    /// <summary>
    /// Returns true only if the save and all three reference updates finish without an exception.
    /// The old customer document is left as it is; only references to it are moved.
    /// </summary>
    public async Task<bool> Merge(customer newCustomer, customer oldCustomer)
    {
        try
        {
            // The old customer's communications and contacts are appended to the new customer's
            // lists, so both sets end up on the saved document.
            newCustomer.communications.AddRange(oldCustomer.communications);
            newCustomer.Contacts.AddRange(oldCustomer.Contacts);
            var saveResult = await SaveDocument(newCustomer);
            // References are moved only after the merged customer saves; if Item3 is false nothing
            // is repointed and the method returns false.
            if (saveResult.Item3)
            {
                // These run one after another. If one throws, the catch returns false, but updates
                // already saved stay in place and the later ones do not run.
                await UpdateBids(newCustomer, oldCustomer);
                await UpdateJobs(newCustomer, oldCustomer);
                await UpdateShippers(newCustomer, oldCustomer);
            }
            else
            {
                return false;
            }
        }
        catch (System.Exception e)
        {
            AutoLocator.SendError(e);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Finds every bid whose customer Id matches the old customer and replaces its customer record
    /// with one built from the new customer's id, name, nickname and address. All of them are saved
    /// in one batch.
    /// </summary>
    private async Task UpdateBids(customer newCustomer, customer oldCustomer)
    {
        var bids = await Query<bid>().Add(b => b.customer.Id == oldCustomer.Id).Execute();
        foreach (var bid in bids)
        {
            bid.customer = new businessRecord(newCustomer.Id, newCustomer.name, newCustomer.nickname, newCustomer.Address);
        }
        await SaveDocuments(bids);
    }

    private async Task UpdateJobs(customer newCustomer, customer oldCustomer)
    {
        var jobs = await Query<job>().Add(b => b.customer.Id == oldCustomer.Id).Execute();
        foreach (var b in jobs)
        {
            b.customer = new businessRecord(newCustomer.Id, newCustomer.name, newCustomer.nickname, newCustomer.Address);
        }
        await SaveDocuments(jobs);
    }

    private async Task UpdateShippers(customer newCustomer, customer oldCustomer)
    {
        var shippers = await Query<shipper>().Add(b => b.customer.Id == oldCustomer.Id).Execute();
        foreach (var b in shippers)
        {
            // Shippers store a businessLink rather than a businessRecord, and they get a clone of
            // the new customer's address.
            b.customer = new businessLink { Id = newCustomer.Id, Name = newCustomer.name, Nickname = newCustomer.nickname, address = newCustomer.Address.Clone() };
        }
        await SaveDocuments(shippers);
    }

    protected override GroupSync GetGroupSync()
    {
        return new GroupSync
        {
            GroupName = "Customers",
            IncludeCompanyId = true
        };
    }

    /// <summary>
    /// Fetches one customer by id and stores it in the cache, returning the value StoreItem gives
    /// back.
    /// </summary>
    public async Task<customer> LoadCache(string id)
    {
        var r = await Load(id);
        return _customerCache.StoreItem(r);
    }
}
