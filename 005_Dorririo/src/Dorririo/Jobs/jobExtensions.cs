/*
 * Job-side helpers that connect jobs, bids and folders. Bid creation copies a job's name,
 * customer, contact and address onto a new bid, links it to the job and saves it. Tax info comes
 * from an online rate lookup on the verified address. Folder methods search by job or bid number
 * under the configured search location and remember found directories in a static dictionary keyed
 * by Id. They then open the local path or a SharePoint link. Glue helpers tell which document type
 * a link points to from the prefix of its LinkToId.
 */
using Cards.Documents;
using Cards.Services;
using Cards.Services.Files;
using Dorririo.ViewModels;
using DorriRio.Bids;
using DorriRio.Services;
using System.IO;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Jobs;

public static class jobExtensions
{
    /// <summary>
    /// Shared by all callers for the life of the process and keyed by job Id or glue LinkToId. An
    /// entry is used only while its directory still exists, and it is overwritten when a later
    /// search finds the folder.
    /// </summary>
    static Dictionary<string, DirectoryInfo?> folders = new Dictionary<string, DirectoryInfo?>();

    /// <summary>
    /// The bid's prices to copy onto a job extra: those already held locally, else the server's.
    /// </summary>
    public static async Task<IEnumerable<bidPrice>> BidPricesForJobExtra(this IBid b, ILocator loc)
    {
        // The price set is disposed when the method returns, after ToList has copied out the
        // prices that are returned.
        using var prices = bidEX.Prices(b, loc);
        var local = prices.ToList();
        if (local.Count > 0)
            return local;
        // An empty local set falls through to a load by bid Id from BidFunctionService.
        return await loc.Resolve<BidFunctionService>().LoadBidPrices(b.Id);
    }

    /// <summary>
    /// Stages the bid's prices on the new job extra and shows them: OK keeps them with the scope
    /// name entered, Cancel takes them back and reports false.
    /// </summary>
    public static bool MakeIntoJobExtra(this IBidVM b, jobExtra ex, MaterialPartCalculator calc)
    {
        var vm = new CreateJobViewModel(b, ex, b.Locator, calc);
        if (DialogViewModel.ShowViewOkCancel(new CreateJobView { DataContext = vm }, b.Locator).DialogResult)
        {
            ex.Scope = vm.ScopeName;
            return true;
        }
        // Runs only on cancel, because the view model has already staged prices on the extra
        // before the dialog opened.
        vm.RevertStagedPrices();
        return false;
    }

    public static async Task<bid?> MakeBidAsync(this jobVM j, TMessenger _caller, bool open = false)
    {
        return await MakeBidAsync(j.doc, _caller, j.Locator, open);
    }
    public static async Task<bid?> MakeBidAsync(this IJob j, TMessenger _caller, ILocator loc, bool open = false)
    {
        var user = loc.GetUser();
        // Both checks must pass: create permission on Bids and BidSaveAuthorization. Otherwise
        // null is returned before any bid is requested.
        if (!CardsAuthorization.IsCreateAuthorized(user, "Bids") || !BidSaveAuthorization.MaySave(user))
        {
            return null;
        }
        var _bidService = loc.Resolve<BidFunctionService>();
        bid? b = await _bidService.GetNewBid();
        // GetNewBid may give null; then nothing is saved and null is returned.
        if (b != null)
        {
            b.name = j.name;
            // Customer and contact are copied only when the job has them, so otherwise the new bid
            // keeps what GetNewBid gave it.
            if (j.customer is not null)
                b.customer = j.customer;
            if (j.Contact is not null)
                b.Contact = j.Contact;
            // extraforjobId marks the bid as an extra for this job, and LinkBidToJob records the
            // job's Id and number on the bid as well.
            b.extraforjobId = j.Id;
            j.address.CopyTo(b);
            b.Status = BidStatus.BIDDING;
            b.date = DateTime.Now;
            BidJobLink.LinkBidToJob(b, j.Id, j.number, false);
            var saveResult = await _bidService.SaveDocument(b);
            // The bid from the save result replaces the local one, so both the caller and
            // OpenBidAsync get the copy the service returned.
            b = saveResult.Item2;
            if (open)
            {
                await b.OpenBidAsync(_caller, loc);
            }
            return b;
        }
        return null;
    }
    public static jobExtra? BaseExtra(this IJob j, ILocator loc)
    {
        // Matches the extra whose Number is exactly "BASE" and gives null when there is none. The
        // extras set is disposed after the search.
        using (var exs = j.Extras(loc))
            return exs.FirstOrDefault(e => e.Number == "BASE");
    }
    public static async Task SetTaxInfoAsync(this IJobVM j)
    {
        await j.SetTaxInfoAsync(j.Locator);
    }
    public static async Task SetTaxInfoAsync(this IJob j, ILocator loc)
    {
        // Resale jobs skip the lookup: county and license city are cleared, the rate is set to
        // zero, and the rate date is set to today.
        if (j is IResale && j.resale)
        {
            j.County = "";
            j.LicenseCity = "";
            j.taxRate = (decimal)0.0M;
            j.taxRateDate = DateTime.Now.Date;
            return;
        }

        if (j is null)
            return;

        // A missing or empty address leaves the tax fields unchanged.
        if (j.address is null)
            return;

        if (j.address.IsEmpty())
            return;

        var _onlinetaxservice = loc.Current.Resolve<IOnlineTaxRateService>();
        //check validity of address
        address? verifiedAddress = await loc.Current.Resolve<StreetService>().Verify(j.address);
        // If verification gives nothing, the job's own address is used for the rate lookup.
        if (verifiedAddress == null)
            verifiedAddress = j.address;
        // Only an empty zip is filled in from the verified address; the job's other address fields
        // are not overwritten.
        if (j is not null && j.address.zip.IsEmpty() && verifiedAddress != null && verifiedAddress.zip.NotEmpty())
            j.address.zip = verifiedAddress.zip;
        if (verifiedAddress is null)
            return;

        //ask for the tax rates
        TaxRate? rates = await _onlinetaxservice.TaxRates(verifiedAddress);
        // A null rate result leaves the existing tax fields as they were. A missing county or city
        // becomes an empty string.
        if (rates is not null && j is not null)
        {
            j.County = rates.County ?? string.Empty;
            j.LicenseCity = rates.City ?? string.Empty;
            j.taxRate = rates.Rate;
            j.taxRateDate = DateTime.Now.Date;
        }

        _onlinetaxservice = null;
    }

    #region Job open

    /// <summary>
    /// Creates a new instance of the job info window for the selected job
    /// </summary>
    public static async Task OpenJobInfoAsync(this IJob j, TMessenger _caller, ILocator loc)
    {
        if (j is not null)
        {
            string id = j.Id;
            //create in container so resolution will know about any dependency
            var vm = loc.Current.Resolve<JobInfoViewModel>(j.Id);

            await vm.Load();
            await vm.LoadJob(id);

            OpenTabMessage m = new OpenTabMessage(vm);
            _caller.Send(m);
        }
    }
    public static async Task OpenJobTakeoffAsync(this IJob j, TMessenger caller, ILocator loc)
    {
        if (j is not null)
        {
            string id = j.Id;
            //create in container so resolution will know about any dependency
            var vm = loc.Current.Resolve<JobTakeoffViewModel>(j.Id);

            // Unlike the info view, only LoadJob is awaited before the tab opens.
            await vm.LoadJob(id);

            OpenTabMessage m = new OpenTabMessage(vm);
            caller.Send(m);
        }
    }
    #endregion

    #region Folder management
    public static async Task<FileOpenResult> OpenFolderAsync(this IJobVM item)
    {
        return await item.OpenFolderAsync(item.Locator);
    }
    public static async Task<FileOpenResult> OpenFolderAsync(this IJob item, ILocator loc)
    {
        // Checks the cache first. On a miss the folder is searched by job number and cached only
        // if the directory exists.
        string? local = CachedFolder(item.Id);
        if (local == null)
        {
            DirectoryInfo? ti = await sourceFolder(item, loc);
            if (ti is not null && ti.Exists)
            {
                folders[item.Id] = ti;
                local = ti.FullName;
            }
        }
        // The SharePoint link is computed whether or not a local folder was found, and both go
        // into the request.
        string? sp = SharePointLinks.TryJobFolder(item);
        return await loc.Files().OpenAsync(FileOpenRequest.ForFolder(local, sp), CancellationToken.None);
    }
    #region SharePoint
    public static async Task<FileOpenResult> OpenJobFolderByNumberAsync(this ILocator loc, string jobNumber)
    {
        DirectoryInfo? ti = await jobFolder(jobNumber, loc);
        // A missing or nonexistent directory gives a null local path, and only then is SharePoint
        // consulted. At most one of the two is set, and neither is set when the lookup finds
        // nothing.
        string? local = ti is not null && ti.Exists ? ti.FullName : null;
        string? sp = local is not null
            ? null
            : await SharePointFolderLookup.JobFolderAsync(loc, null, jobNumber);
        return await loc.Files().OpenAsync(FileOpenRequest.ForFolder(local, sp), CancellationToken.None);
    }
    public static async Task<FileOpenResult> OpenJobFolderAsync(this Glue item, ILocator loc)
    {
        // Glue that does not point at a job gives NoFolder without any search.
        if (!item.LinksTo<job>())
            return FileOpenResult.NoFolder();

        string? local = CachedFolder(item.LinkToId);
        if (local == null)
        {
            // The search text is the glue's Description, which is returned only for job links;
            // null becomes an empty search string.
            DirectoryInfo? ti = await jobFolder(item.DescriptionFor<job>() ?? string.Empty, loc);
            if (ti is not null && ti.Exists)
            {
                folders[item.LinkToId] = ti;
                local = ti.FullName;
            }
        }
        return await OpenGlueFolderAsync(item, local, loc);
    }
    public static async Task<FileOpenResult> OpenBidFolderAsync(this Glue item, ILocator loc)
    {
        if (!item.LinksTo<bid>())
            return FileOpenResult.NoFolder();

        string? local = CachedFolder(item.LinkToId);
        if (local == null)
        {
            DirectoryInfo? ti = await bidFolder(item.DescriptionFor<bid>() ?? string.Empty, loc);
            if (ti is not null && ti.Exists)
            {
                folders[item.LinkToId] = ti;
                local = ti.FullName;
            }
        }
        return await OpenGlueFolderAsync(item, local, loc);
    }
    private static async Task<FileOpenResult> OpenGlueFolderAsync(Glue item, string? local, ILocator loc)
    {
        // SharePoint is consulted only when no local folder exists.
        string? sp = local is not null
            ? null
            : await SharePointFolderLookup.GlueFolderAsync(item, loc);
        return await loc.Files().OpenAsync(FileOpenRequest.ForFolder(local, sp), CancellationToken.None);
    }
    #endregion SharePoint
    static string? CachedFolder(string? id)
    {
        // A null id, an unknown id, or a folder deleted since it was cached all give null, so
        // callers search again.
        return id is not null && folders.TryGetValue(id, out DirectoryInfo? ti) && ti.Exists
            ? ti.FullName
            : null;
    }
    public static bool LinksTo<T>(this Glue glue)
    {
        // The type's simple name is the prefix, and the test is case-sensitive. For example,
        // typeof(job) gives "job", so a LinkToId starting with "job" matches.
        string abbrv = typeof(T).Name;
        return glue.LinkToId.StartsWith(abbrv);
    }
    public static string? IdFor<T>(this Glue glue)
    {
        string abbrv = typeof(T).Name;
        // Gives the whole LinkToId unchanged when the prefix matches, not the part after it.
        return glue.LinkToId.StartsWith(abbrv) ? glue.LinkToId : null;
    }
    public static string? DescriptionFor<T>(this Glue glue)
    {
        return glue.DescriptionFor(typeof(T));
    }
    public static string? DescriptionFor(this Glue glue, Type t)
    {
        string abbrv = t.Name;
        return glue.DescriptionFor(abbrv);
    }
    public static string? DescriptionFor(this Glue glue, string typename)
    {
        return glue.LinkToId.StartsWith(typename) ? glue.Description : null;
    }
    public static async Task<string?> Folder(this jobVM item)
    {
        return await item.doc.Folder(item.Locator);
    }
    public static async Task<string?> Folder(this IJob item, ILocator loc)
    {
        // Applies the same rule as CachedFolder: a cached directory is returned only while it
        // still exists.
        if (folders.ContainsKey(item.Id))
        {
            DirectoryInfo? existing = folders[item.Id];
            if (existing != null && existing.Exists)
            {
                return existing.FullName;
            }
        }
        if (item is not null)
        {
            IJob j = item;
            // On a miss the job number is searched, and the result is cached and returned only if
            // the directory exists.
            DirectoryInfo? ti = await sourceFolder(j, loc);
            if (ti is not null && ti.Exists)
            {
                folders[j.Id] = ti;
                return ti.FullName;
            }
        }
        return null;
    }
    public static async Task FindFolder(this IJobVM j)
    {
        await j.FindFolder(j.Locator);
    }
    public static async Task FindFolder(this IJob j, ILocator loc)
    {
        // Search failures are reported through SendError and do not propagate. On success only the
        // cache is updated and nothing is returned.
        try
        {
            DirectoryInfo? ti = await sourceFolder(j, loc);
            if (ti is not null && ti.Exists)
            {
                folders[j.Id] = ti;
            }
        }
        catch (Exception ex)
        {
            await loc.SendError(ex);
        }
    }
    static async Task<DirectoryInfo?> sourceFolder(IJob j, ILocator loc)
    {
        return await jobFolder(j.number, loc);
    }
    static async Task<DirectoryInfo?> jobFolder(string search, ILocator loc)
    {
        // A missing SearchFolderLocation setting becomes an empty root path for the search.
        var ls = loc.Current.LocalSettings();

        var fs = new FolderSearchService();
        return await fs.FindJobAsync(ls.SearchFolderLocation ?? string.Empty, search);
    }
    static async Task<DirectoryInfo?> sourceFolder(IBid j, ILocator loc)
    {
        return await bidFolder(j.number, loc);
    }
    static async Task<DirectoryInfo?> bidFolder(string search, ILocator loc)
    {
        var ls = loc.Current.LocalSettings();

        var fs = new FolderSearchService();
        return await fs.FindBidAsync(ls.SearchFolderLocation ?? string.Empty, search, null);
    }
    #endregion
    #region Bid open
    /// <summary>
    /// Creates a new instance of the bid manger for the selected jobextra
    /// </summary>
    public static async Task<bid?> OpenBidAsync(this IJobExtra j, TMessenger _caller, ILocator loc)
    {
        if (j is not null)
        {
            // Opening requires create permission on Bids, while GetBidAsync below needs only read
            // permission.
            if (!CardsAuthorization.IsCreateAuthorized(loc.Current.CurrentUser(), "Bids"))
            {
                return null;
            }
            var bidservice = loc.Resolve<BidFunctionService>();
            // A null service gives a null bid instead of throwing, so the method returns null.
            bid? b = await (bidservice?.GetBid(j.BidNo) ?? Task.FromResult<bid?>(null));
            if (b is not null)
            {
                await b.OpenBidAsync(_caller, loc);
                return b;
            }
        }
        return null;
    }
    public static async Task<bidVM?> GetBidAsync(this IJobExtraVM j)
    {
        var b = await j.GetBidAsync(j.Locator);
        // The bid is wrapped in a bidVM through the locator only when it was found.
        return b is null ? null : j.Locator.ResolveVM<bidVM>(b);
    }
    public static async Task<bid?> GetBidAsync(this IJobExtra j, ILocator loc)
    {
        if (j is not null)
        {
            if (!CardsAuthorization.IsReadAuthorized(loc.Current.CurrentUser(), "Bids"))
            {
                return null;
            }
            var bidservice = loc.Resolve<BidFunctionService>();
            return await (bidservice?.GetBid(j.BidNo) ?? Task.FromResult<bid?>(null));
        }
        return null;
    }
    #endregion
}
