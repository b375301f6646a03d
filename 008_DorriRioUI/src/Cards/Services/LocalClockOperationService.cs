/*
 * Keeps clock operations that have not yet reached the server in a repository mirrored to a file.
 * It also tracks each employee's latest known operation, both in memory and in a second file.
 * Store marks an operation as its employee's latest, adds it to the repository, writes both
 * caches, then tries to post every pending operation. Operations the server accepts are removed,
 * and the file is rewritten with the rest. GetLast answers at once from the in-memory map while a
 * server lookup starts, and that lookup refreshes the map when it returns an operation.
 */
using Cards.Documents;
using Dorririo.Clock;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Services;

public class LocalClockOperationService : IClockOperationService
{
    private readonly IFileService fileService;
    private readonly IClockService clockService;
    /// <summary>
    /// Latest known operation per employee id, filled by Store, by server lookups and from the
    /// LastOperations file.
    /// </summary>
    private Dictionary<string, ClockOperation?> lastOps;
    private readonly IRepository uow;

    private const string UnsavedOperations = nameof(UnsavedOperations);
    private const string LastOperations = nameof(LastOperations);

    public LocalClockOperationService(IClockService clockService, IRepository rep, IFileService fserv)
    {
        this.clockService = clockService;
        fileService = fserv;
        lastOps = [];
        uow = rep;
    }

    async Task CacheUnsavedOperations()
    {
        // Cached operations are merged into the repository before the file is overwritten, so
        // entries written in an earlier session are kept.
        await LoadCachedUnsavedOperations();
        await OverwriteCachedUnsavedOperations();
    }

    async Task OverwriteCachedUnsavedOperations()
    {
        var ops = uow.Items<ClockOperation>().ToList();
        await fileService.WriteAsync(UnsavedOperations, ops);
    }

    async Task CacheLastOperations()
    {
        await fileService.WriteAsync(LastOperations, lastOps.Values.ToList());
    }

    async Task LoadCachedUnsavedOperations()
    {
        var ops = await fileService.ReadAsync<ClockOperation>(UnsavedOperations);
        uow.StoreItems(ops);
    }

    async Task LoadCachedLastOperations()
    {
        var ops = await fileService.ReadAsync<ClockOperation>(LastOperations);
        foreach (var op in ops)
        {
            var current = lastOps.SafeGet(op.EmployeeId);
            var timeCurrent = current?.TimeStamp;
            var timeop = op.TimeStamp;
            // Keeps whichever operation is newer: an in-memory 08:00 entry is replaced by a cached
            // 09:00 one, but not the reverse.
            if (current == null || timeCurrent < timeop)
            {
                lastOps.SafeAdd(op.EmployeeId, op);
            }
        }
    }

    public async Task Store(ClockOperation op)
    {
        SetLast(op);
        uow.StoreItem(op);
        await SaveCache();
        await PostOperations();
    }

    void SetLast(ClockOperation op)
    {
        lastOps.SafeAdd(op.EmployeeId, op);
    }

    bool posting;

    public async Task PostOperations()
    {
        // Returns at once if an earlier call is still posting, so the same pending operation is
        // not sent twice.
        if (posting) return;
        posting = true;
        await LoadCachedUnsavedOperations();
        var ops = uow.Items<ClockOperation>().ToList();
        foreach (var op in ops)
        {
            var posted = await Post(op);
            if (posted)
            {
                uow.Remove(op);
            }
        }
        await OverwriteCachedUnsavedOperations();
        posting = false;
    }

    private async Task<bool> Post(ClockOperation op)
    {
        try
        {
            // Any exception counts as not posted, so the operation stays pending and the loop
            // moves on to the next one.
            return await clockService.PostClockOperation(op);
        }
        catch
        {
            return false;
        }
    }

    public async Task SaveCache()
    {
        await CacheUnsavedOperations();
        await CacheLastOperations();
    }

    public async Task LoadCache()
    {
        await LoadCachedLastOperations();
        await LoadCachedUnsavedOperations();
    }

    public async Task<IEnumerable<ClockOperation>> LoadUnSaved()
    {
        await LoadCachedUnsavedOperations();
        return uow.Items<ClockOperation>();
    }

    public Loader<ClockOperation> GetLast(string empId)
    {
        var last = lastOps.SafeGet(empId);
        return new Loader<ClockOperation>(LoadLast(empId), last);
    }

    async Task<ClockOperation?> LoadLast(string empId)
    {
        var op = await clockService.GetLastOperation(empId);
        if (op != null)
        {
            SetLast(op);
        }
        return op;
    }
}
