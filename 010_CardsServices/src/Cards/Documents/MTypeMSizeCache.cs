/*
 * Holds the material type and size cache for one company in a named repository. LoadAll fetches
 * mtypes and msizes through MSizeService, either in full or only those changed since the last
 * load, and the loadingMTypes and loadingMSizes tasks let every lookup wait for a fetch in
 * progress. Size lookups process the user's text with the type's ProcessSize and then match the
 * result against each size's aliases. The *Aliases and MSizeGrades methods return collections that
 * are filled later on the caller's synchronization context.
 */
using Cards.Services;
using DynamicData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

public partial class MTypeMSizeCache(MSizeService msizes, ILocator loc) : IMTypeMSizeCache
{
    MSizeService msizeService = msizes;
    IRepository rep = loc.Repository("MtypeMSizeCacheRepository");

    private TimeSpan expire = new TimeSpan(0, 5, 0);
    private ILocator loc = loc;

    /// <summary>
    /// Null until LoadAll first runs, so Loading does not start a fetch on its own. A faulted task
    /// rethrows on every later await until LoadAll replaces it.
    /// </summary>
    private Task? loadingMTypes;
    private Task? loadingMSizes;

   private async Task LoadAll()
    {
        // The stamp is taken before fetching, so items changed during the fetch fall inside the
        // next incremental window. lastLoad is not updated if either load throws, because WhenAll
        // rethrows.
        var stamp = DateTime.UtcNow;
        loadingMTypes = LoadMTypes();
        loadingMSizes = LoadMSizes();
        await Task.WhenAll(loadingMTypes, loadingMSizes);
        lastLoad = stamp;
    }

    public async Task Refresh()
    {
        try
        {
            // Waits for any load already running and ignores its failure, so a previously faulted
            // load does not block a fresh one.
            await Loading();
        }
        catch (Exception)
        {
        }
        await LoadAll();
    }

    public async Task SetMSize(IMaterial mat)
    {
        var type = await FindMType(mat);
        var msz = await FindMSize(mat, type);
        if (msz != null)
        {
            mat.msizeId = msz.Id;
            mat.mtypeId = msz.mtypeId;
            // A size without its own nestable setting takes its type's.
            mat.Nestable = msz.nestable ?? type!.nestable;
        }
        else
            mat.Nestable = Nestable.EA;
    }

    public async Task<msize?> FindMSize(IMaterial mat, mtype? type = null)
    {
        await Loading();
        // Loading is awaited before the null check, so even a null material waits for a load that
        // is still running.
        if (mat == null)
            return null;
        // A caller that already has the type can pass it in to skip a second type lookup.
        mtype? table = type ?? await FindMType(mat);
        if (table != null)
        {
            var ProssedSize = table.ProcessSize(mat.size);
            var row = await LocalFindMSize(table, ProssedSize.size);
            if (row != null)
                return row;
        }
        return null;
    }

    public async Task Loading()
    {
        await LoadingMTypes();
        if (loadingMSizes != null)
            await loadingMSizes;
    }
    private readonly object mtypelock = new object();
    private readonly object msizelock = new object();

    private async Task LoadingMTypes()
    {
        if (loadingMTypes != null)
        {
            await loadingMTypes;
        }
    }

    public async Task<msize?> LocalFindMSize(mtype mt, string msizeAlias)
    {
        if (msizeAlias == null)
            return null;
        await Loading();
        var tid = mt.Id;
        // The alias is trimmed and lower-cased, then compared for equality with each alias's name;
        // the search covers only sizes of the given type.
        var alias = msizeAlias.Trim().ToLower();

        var m = loc.Cache<msize>().AllItems()
            .Where(m => m.mtypeId == tid && m.Aliases.Any(p => p.name == alias))
            .FirstOrDefault();

        return m;
    }

  /// <summary>
  /// Unlike LocalFindMSize, these searches match any alias whose name contains the text, so "1/2"
  /// also finds "11/2". They do not await Loading and read whatever is cached at the time.
  /// </summary>
  public DocumentSet<msize> LocalFindMSizes(mtype mt, string msizeAlias)
    {
        if (msizeAlias.IsEmpty())
            return DocumentSet<msize>.Empty();

        var tid = mt.Id;
        var alias = msizeAlias.ToLower().TrimNull();
        return loc.Cache<msize>().Connect().Filter(m => m.mtypeId == tid).Filter(m => m.Aliases.Any(p => p.name.Contains(alias))).DocumentSet();
    }

    public DocumentSet<msize> LocalFindMSizes(string msizeAlias)
    {
        var alias = msizeAlias.ToLower().TrimNull();
        return loc.Cache<msize>().Connect().Filter(m => m.Aliases.Any(p => p.name.Contains(alias))).DocumentSet();
    }

    public DocumentSet<msize> LocalFindMSizes(mtype mt)
    {
        var tid = mt.Id;
        return loc.Cache<msize>().Connect().Filter(m => m.mtypeId == tid).DocumentSet();
    }


    private async Task<mtype?> LocalFindMType(string mtalias)
    {
        await LoadingMTypes();
        try
        {
            var alias = mtalias.ToLower().TrimNull();

            return loc.Cache<mtype>().AllItems().Where(m => m.Aliases.Any(p => p.name == alias)).FirstOrDefault();
        }
        catch (Exception)
        {
        }
        return null;
    }

    private async Task LoadMTypes()
    {
        IEnumerable<mtype> datar = [];
        var stamp = DateTime.UtcNow;
        // With no previous load, everything is fetched; otherwise only items changed since
        // lastLoad, which are merged over the existing entries.
        if (lastLoad == null)
            datar = await msizeService.LoadMTypes();
        else
            datar = await msizeService.LoadMTypes(lastLoad.Value);

        lock (mtypelock)
        {
            foreach (mtype mt in datar)
                rep.StoreItem(mt);
        }
    }

    private async Task LoadMSizes()
    {
        IEnumerable<msize> datar = [];
        var stamp = DateTime.UtcNow;
        if (lastLoad == null)
            datar = await msizeService.LoadMSizes();
        else
            datar = await msizeService.LoadMSizes(lastLoad.Value);

        lock (msizelock)
        {
            foreach (msize mt in datar)
                rep.StoreItem(mt);
        }
    }

    private mtype? GetMTypeFromDescription(string description)
    {
        return null;
    }

    private IEnumerable<msize> Msizes(mtype mt)
    {
        return loc.Cache<msize>().AllItems().Where(m => m.mtypeId == mt.Id);
    }

    /// <summary>
    /// Picks the alias found earliest in the description and, on a tie, the longer alias. For
    /// example, in "PL 1/2 X 10" the aliases "1/2" and "1/2 X 10" both start at index 3, so "1/2 X
    /// 10" is chosen. The search ignores case and gives null if nothing matches.
    /// </summary>
    private async Task<msize?> GetMSizeFromDescription(mtype mt, string description)
    {
        var options = Msizes(mt).SelectMany(size => size.Aliases.Select(a => (a.Name, size)));

        // Track the best match found so far
        (int Position, msize Size, string Alias) bestMatch = (-1, null, null);

        foreach ((var name, var size) in options)
        {
            int position = description.IndexOf(name, StringComparison.OrdinalIgnoreCase);

            if (position != -1)
            {
                // First match OR same position but longer match OR earlier position
                if (bestMatch.Position == -1 ||
                    (position == bestMatch.Position && name.Length > bestMatch.Alias.Length) ||
                    (position < bestMatch.Position))
                {
                    bestMatch = (position, size, name);
                }
            }
        }
        return bestMatch.Size;
    }

    /// <summary>
    /// Uses the same earliest-then-longest rule over the size's grade names and gives null when no
    /// grade appears in the description.
    /// </summary>
    private async Task<string?> GetGradeFromDescription(msize size, string description)
    {
        // Try to find grade in the description
        (int Position, string Alias) selection = (-1, null);
        var grades = await size.AllGrades(this);
        foreach (var grade in grades)
        {
            int position = description.IndexOf(grade, StringComparison.OrdinalIgnoreCase);

            if (position != -1)
            {
                // First match OR same position but longer match OR earlier position
                if (selection.Position == -1 ||
                    (position == selection.Position && grade.Length > selection.Alias.Length) ||
                    (position < selection.Position))
                {
                    selection = (position, grade);
                }
            }
        }
        return selection.Alias;
    }

    /// <summary>
    /// An empty type alias returns null before the cache is consulted.
    /// </summary>
    public async Task<msize?> FindMSize(string mtypeAlias, string msizeAlias)
    {
        if (mtypeAlias.IsEmpty())
            return null;
        await Loading();
        var table = await FindMTypeByAlias(mtypeAlias);
        if (table != null)
        {
            var ProssedSize = table.ProcessSize(msizeAlias);
            var row = await LocalFindMSize(table, ProssedSize.size);
            if (row != null)
                return row;
        }
        return null;
    }

    /// <summary>
    /// Returns an empty collection at once and fills it when the aliases arrive. The continuation
    /// runs on the caller's synchronization context, so these methods must be called from a thread
    /// that has one, such as a UI thread. A failed load leaves the collection empty.
    /// </summary>
    public ObservableCollection<string> MTypeAliases()
    {
        var sizes = new ObservableCollection<string>();
        GetMTypeAliases().ContinueWith(at =>
            {
                if (!at.IsFaulted)
                {
                    var r = at.Result;
                    sizes.AddRange(r);
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        return sizes;
    }

    public ObservableCollection<string> MSizeAliases(string type)
    {
        var sizes = new ObservableCollection<string>();
        GetMSizeAliases(type).ContinueWith(at =>
        {
            var r = at.Result;
            if (r != null)
                sizes.AddRange(r);
        }, TaskScheduler.FromCurrentSynchronizationContext());
        return sizes;
    }
    public ObservableCollection<string> MSizeGrades(string type, string size)
    {
        var sizes = new ObservableCollection<string>();
        // With no type there is nothing to look up, so the empty collection is returned without
        // starting a task.
        if (type.IsEmpty())
            return sizes;
        GetGrades(type, size).ContinueWith(at =>
        {
            if (!at.IsFaulted)
            {
                var r = at.Result;
                if (r != null)
                    sizes.AddRange(r);
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
        return sizes;
    }

    public async Task<msize?> FindMSize(mtype mt, string msizeAlias)
    {
        await Loading();
        if (mt != null)
        {
            var ProssedSize = mt.ProcessSize(msizeAlias);
            var row = await LocalFindMSize(mt, ProssedSize.size);
            if (row != null)
                return row;
        }
        return null;
    }

    /// <summary>
    /// Returns both values when the size exists; an unknown or blank id gives (null, null).
    /// </summary>
    public async Task<(mtype? Type, msize? size)> FindMSizeById(string msizeId)
    {
        await Loading();
        mtype? mtype = null;
        var msz = await LocalFindMSizeById(msizeId);
        if (msz != null)
        {
            mtype = await FindMTypeById(msz.mtypeId);
        }
        return (mtype, msz);
    }

    private async Task<msize?> LocalFindMSizeById(string id)
    {
        await Loading();
        if (id.IsNullOrWhiteSpace())
            return null;
        var m = loc.Cache<msize>().AllItems()
            .Where(m => m.Id == id).FirstOrDefault();
        return m;
    }
    public async Task<(mtype? Type, msize? size)> FindMTypeMSize(string mtypeAlias, string msizeAlias)
    {
        // Only the type alias is upper-cased here; the size alias is normalised later by
        // ProcessSize and LocalFindMSize.
        var key = new materialKey(mtypeAlias.ToUpper(), msizeAlias);
        if (key == null)
            return (null, null);
        var mt = await FindMTypeByAlias(key.type);
        if (mt != null)
        {
            var ProssedSize = mt.ProcessSize(key.size);
            var row = await LocalFindMSize(mt, ProssedSize.size);
            if (row != null)
                return (mt, row);
        }
        // The pair is all or nothing: a known type with an unknown size still returns (null,
        // null).
        return (null, null);
    }

    /// <summary>
    /// Resolution runs type, then size within that type, then grade within that size. It stops at
    /// the first stage that finds nothing and returns what it has found so far.
    /// </summary>
    public async Task<DescriptionResult> FindMTypeMSize(string description)
    {
        var table = GetMTypeFromDescription(description);
        if (table == null)
            return new DescriptionResult(null, null, null);
        var size = await GetMSizeFromDescription(table, description);
        if (size == null)
            return new DescriptionResult(table, null, null);
        var grade = await GetGradeFromDescription(size, description);

        return new DescriptionResult(table, size, grade);
    }
}
