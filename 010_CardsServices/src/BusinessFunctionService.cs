/*
 * Keeps a local cache of business records from separate customer and vendor endpoints and merges
 * two records through the server. Loads fetch whole lists or single ids and write each record into
 * the shared _cache. MergeAsync checks its inputs and the user's rights, saves the kept record
 * when needed, posts both ids, parses the reply with ReadMergeResult and, only on success, lets
 * ApplyMerge update the cache.
 */
using System.Reactive.Subjects;
using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Documents;
using Calteto.Repository;
using DynamicData;
using System.Collections;
using Calteto.Tools;
using Calteto.Services;

namespace Cards.Services
{
    public class BusinessFunctionService : SyncQueryService<business>, IProspectService<business>
    {
        /// <summary>
        /// Resolved once from the locator; loads and merges write into it and the LoadXIntoCache
        /// methods read from it.
        /// </summary>
        ITypeCache<business> _cache;
        public BusinessFunctionService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc)
        {
            _cache = IRepositoryEX.Cache<business>(loc);
        }
        public async Task<business> Load(string businessId)
        {
            // The vendor endpoint is asked only when the customer one returns null, so an id known
            // to both yields the customer copy.
            var request = CustomerConnection + '/' + businessId;
            var cust = await GetAsync<business>(request);
            if (cust != null)
                return cust;
            request = VendorConnection + '/' + businessId;
            return await GetAsync<business>(request);
        }
        static readonly string GetCustomersConnection = BaseURL + "GetCustomers";
        static readonly string CustomerConnection = BaseURL + "Customer";

        static readonly string GetVendorsConnection = BaseURL + "GetVendors";
        static readonly string VendorConnection = BaseURL + "Vendor";

        static readonly string MergeConnection = BaseURL + "MergeBusiness";

        public async Task<ITypeCache<business>> CacheLoadAll()
        {
            // Set before loading starts, so it marks when the refresh began, not when it finished.
            stamp = DateTime.UtcNow;
            await LoadCustomers();
            await LoadVendors();
            return  _cache;
        }
        async Task LoadCustomers()
        {
            var customers = await GetCustomersAsync(GetCustomersConnection);

            // A fetch failure happens before this try and reaches the caller; an exception inside
            // the loop only ends it, keeping the records already stored.
            try
            {
                foreach (var cust in customers)
                    _cache.StoreItem(cust);
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        async Task LoadVendors()
        {
            var vendors = await GetVendorsAsync(GetVendorsConnection);

            try
            {
                foreach (var b in vendors)
                    _cache.StoreItem(b);
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }
        public async Task LoadAllIntoCache() => await CacheLoadAll();
        public async Task<IEnumerable<business>> LoadCustomersIntoCache()
        {
            await LoadCustomers();
            // Queries the whole cache, so customers stored by earlier loads are returned too.
            return _cache.Query(b => b.IsCustomer);
        }
        public async Task<IEnumerable<business>> LoadVendorsIntoCache()
        {
            await LoadVendors();
            return _cache.Query(b => b.IsVendor);
        }

        /// <summary>Merges <paramref name="old"/> into <paramref name="keep"/>, keeping the remaining id. Passes back a message describing the outcome.</summary>
        public async Task<BusinessMergeResult> MergeAsync(business keep, business old)
        {
            // Checks run in order: missing records, same record or Id, rights, unsaved old record;
            // each returns a failed result before any save or merge request is sent.
            if (keep == null || old == null)
                return BusinessMergeResult.Fail(System.Net.HttpStatusCode.BadRequest, "Choose the record to keep and the record to merge.");

            if (keep == old || keep.Id == old.Id)
                return BusinessMergeResult.Fail(System.Net.HttpStatusCode.BadRequest, "A record cannot be merged into itself.");

            var user = Locator.Current.CurrentUser();
            if (!BusinessMerge.HasDualRoleMergeRights(user, keep, old))
                return BusinessMergeResult.Fail(System.Net.HttpStatusCode.Forbidden, "Merging a customer that is also a vendor needs both Customers and Vendors edit rights.");

            try
            {
                if (string.IsNullOrEmpty(old.ETag))
                    return BusinessMergeResult.Fail(System.Net.HttpStatusCode.BadRequest, $"Save {old.name} before merging it.");

                // The kept record is saved first when it has no ETag or has local edits, so the
                // server merges into its current content; Item3 of the save result is read as
                // success, and a failure stops here before any merge request.
                if (string.IsNullOrEmpty(keep.ETag) || keep.HasChanges())
                {
                    var save = await SaveDocument(keep);
                    if (!save.Item3)
                        return BusinessMergeResult.Fail(System.Net.HttpStatusCode.Conflict, $"Saving {keep.name} failed, so nothing was merged.");
                }

                var req = new BusinessMergeRequest { KeepId = keep.Id, OldId = old.Id };
                var res = await PostAsync(MergeConnection, req);
                // The cache changes only when the parsed result reports success.
                var result = await ReadMergeResult(res);
                if (result.Succeeded)
                    ApplyMerge(result, old);

                return result;
            }
            catch (Exception ex)
            {
                // Exceptions from the save, post or cache update are reported and returned as an
                // InternalServerError result rather than rethrown.
                await ErrorServiceFactory.Current.SendAsync(ex);
                return BusinessMergeResult.Fail(System.Net.HttpStatusCode.InternalServerError, "Merge failed: " + HttpUserMessage.ForDisplay(ex));
            }
        }

        /// <summary>Returns only whether <see cref="MergeAsync"/> succeeded.</summary>
        public async Task<bool> Merge(business keep, business old)
        {
            var result = await MergeAsync(keep, old);
            return result.Succeeded;
        }

        static async Task<BusinessMergeResult> ReadMergeResult(HttpResponseMessage res)
        {
            BusinessMergeResult result = null;
            try
            {
                var payload = await res.Content.ReadAsStringAsync();
                // Only a body starting with '{' after leading whitespace is parsed; empty,
                // non-JSON and malformed bodies leave result null.
                if (!string.IsNullOrWhiteSpace(payload) && payload.TrimStart().StartsWith('{'))
                    result = System.Text.Json.JsonSerializer.Deserialize<BusinessMergeResult>(payload);
            }
            catch (System.Text.Json.JsonException) { }

            // Example: an HTML page with status 200 becomes BadGateway, while an empty 404 stays
            // 404.
            if (result == null)
            {
                // A 200 with no JSON usually means another layer (proxy/filter) answered, not our controller.
                return BusinessMergeResult.Fail(
                    res.StatusCode == System.Net.HttpStatusCode.OK ? System.Net.HttpStatusCode.BadGateway : res.StatusCode,
                    $"Merge failed ({(int)res.StatusCode}). Nothing was deleted; try again.");
            }

            // A JSON body on an error status keeps its message but is forced to fail, so
            // ApplyMerge is skipped.
            if (!res.IsSuccessStatusCode)
                result.Succeeded = false;
            return result;
        }
        void ApplyMerge(BusinessMergeResult result, business old)
        {
            // The kept record comes from the server reply, not the caller's object; it is marked
            // accepted before SyncItem puts it into the cache.
            var keep = result.Keep;
            if (keep != null)
            {
                keep.AcceptChanges();
                _cache.SyncItem(keep);
            }
            // The caller's old object is removed when the server reports a deleted id or an
            // earlier merge.
            if (result.DeletedId != null || result.AlreadyMerged)
                _cache.Delete(old);
        }

        internal static GroupSync BusinessesGroup()
        {
            return new GroupSync
            {
                GroupName = "Businesses",
                IncludeCompanyId = true
            };
        }

        protected override GroupSync GetGroupSync()
        {
            return BusinessesGroup();
        }

        public async Task<business> LoadCache(string id)
        {
            var bus = await Load(id);
            return _cache.StoreItem(bus);
        }
        /// <summary>
        /// Set only by CacheLoadAll; null until the first full load.
        /// </summary>
        public DateTime? stamp;
    }
}
