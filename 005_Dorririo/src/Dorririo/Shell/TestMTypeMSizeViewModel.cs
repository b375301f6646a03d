/*
 * Runs diagnostic commands and writes their results as a running text log. Test times the loading
 * of the cache, then looks up the same size 100 times in two ways. TestCustomers and TestVendors
 * list the records returned by the business function service. Every message is appended to one
 * shared StringBuilder, and the whole text is pushed through an IProgress into Status, so Status
 * always shows the full log so far.
 */
using CommunityToolkit.Mvvm.Input;
using Calteto.Repository;

using System;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;

using Cards.Documents;
using Cards.Services;

namespace DorriRio.Shell;

public partial class TestMTypeMSizeViewModel : CardsViewModelBase
{
    private IMTypeMSizeCache _cache;
    private IProgress<StringBuilder> progress;
    private StringBuilder builder;
    private BusinessFunctionService bfunc;

    public TestMTypeMSizeViewModel(ILocator loc, IMTypeMSizeCache cache, BusinessFunctionService bfunc) : base(loc)
    {
        _cache = cache;
        this.bfunc = bfunc;
        builder = new StringBuilder();
        // Progress<T> runs this handler on the SynchronizationContext captured here in the
        // constructor. The handler copies the builder's current text into Status with ToString.
        progress = new Progress<StringBuilder>(s => { Status = s.ToString(); });
    }

    public string Status
    {
        get => status;
        set => Set(ref status, value);
    }
    private string status = string.Empty;

    [RelayCommand]
    public async Task Test()
    {
        ReportClear();
        int i = 0;
        var w = new Stopwatch();
        w.Start();
        Report($"Loading MTypes");
        await _cache.Loading();
        // The elapsed time is read before Stop, so it covers only the awaited Loading call.
        Report($"MTypes, MSizes Loaded, took {w.ElapsedMilliseconds} ms");
        w.Stop();

        // Each of the 100 passes awaits both lookups in turn, so the log holds pairs such as "0 -
        // ..." followed by "0,2 - ...".
        while (i < 100)
        {
            await TestFindSizeByTypeName(i);
            await TestFindSizeByAlias(i);
            i++;
        }
        
        Report("Complete");
    }

    [RelayCommand]
    public async Task TestCustomers()
    {
        this.ReportClear();
        foreach(business c in await this.bfunc.LoadCustomersIntoCache())
        {
            this.Report($"Customer: {c.name}, IsCustomer: {c.IsCustomer}");
        }
        this.Report("Complete");
    }

    [RelayCommand]
    public async Task TestVendors()
    {
        this.ReportClear();
        foreach(business b in await this.bfunc.LoadVendorsIntoCache())
        {
            this.Report($"Vendor: {b.name}, IsVendor: {b.IsVendor}");
        }
        this.Report("Complete");
    }

    /// <summary>
    /// Clearing the builder and then reporting it sets Status to an empty string before a new run
    /// starts.
    /// </summary>
    private void ReportClear()
    {
        builder.Clear();
        progress.Report(builder);
    }

    private void Report(string status)
    {
        builder.AppendLine(status);
        progress.Report(builder);
    }

    private async Task TestFindSizeByTypeName(int count)
    {
        var s = await _cache.FindMSize("HSS", "6x6x3/8");

        if(s != null)
        {
            Report($"{count} - Success - HSS {s.FirstAlias}");
        }
        else
        {
            Report($"{count} - Failed to find HSS 6x6x3/8");
        }
    }

    private async Task TestFindSizeByAlias(int count)
    {
        // If the alias lookup returns null, that pass writes no second line to the log.
        var t = await _cache.FindMTypeByAlias("HSS");

        if(t != null)
        {
            var s = await _cache.FindMSize(t, "6x6x3/8");

            if(s != null)
            {
                this.Report($"{count},2 - Success - HSS {s.FirstAlias}");
            }
            else
            {
                this.Report($"{count},2 - Failed to find HSS 6x6x3/8");
            }
        }
    }
}
