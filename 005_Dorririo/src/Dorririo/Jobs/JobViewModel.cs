/*
 * View model for a whole job. It refreshes each extra through a JobExtraViewModel and then
 * processes the job with an SOVCalculator, which the constructor builds from the repository and
 * size cache.
 */
using Cards.Documents;
using Cards.Services;
using System.Collections.ObjectModel;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Jobs;

public class JobViewModel
{
    IJob _job;
    IMTypeMSizeCache sizeCache;
    ILocator _loc;
    IRepository _rep;
    MaterialPartCalculator _calculator;

    public JobViewModel(IJob j, IMTypeMSizeCache cache, IRepository rep)
    {
        _rep = rep;
        _loc = _rep.Locator;
        sizeCache = cache;
        _job = j;
        // Construction fails outright when the job has no repositories to resolve against.
        if (_job.Repositories(_loc).None())
        {
            throw new Exception($"Job Extra Repositories are none");
        }
        _calculator = new SOVCalculator(_rep, sizeCache);

    }
    public async Task RefreshSOVRecalculate()
    {
        await RefreshSOV();
        await _calculator.Process(_job);
    }
    public async Task RefreshSOV()
    {
        // The extras set is disposed once the loop over it ends.
        using (DocumentSet<jobExtra> extras = jobEX.Extras(_job, _loc))
            foreach (jobExtra x in (ReadOnlyCollection<jobExtra>)extras)
            {
                JobExtraViewModel vm = new JobExtraViewModel(x, _rep,sizeCache);
                // The false argument is passed to each extra's refresh, and the job itself is
                // processed once, by RefreshSOVRecalculate after this loop.
                await vm.RefreshSOVRecalculate(false);
            }
    }
}
