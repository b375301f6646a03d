/*
 * View model for one schedule-of-values entry that pushes recalculation outward from the job extra
 * price it belongs to. It recalculates the extra's price, job type and percent complete. Each of
 * the extra's prices then updates the schedule of values through a JobExtraPriceViewModel. On
 * request, the whole job is then run through the material part calculator.
 */
using Cards.Documents;
using Cards.Services;
using Calteto.Documents;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Jobs;

public class JobSOVViewModel : PropertyChangedBase
{
    IJobSOV _sov;
    IJobExtra? _ex;

    MaterialPartCalculator _calculator;
    ILocator _loc;


    public JobSOVViewModel(IJobSOV sov, MaterialPartCalculator calculator, ILocator loc)
    {
        _loc = loc;
        _calculator = calculator;
        _sov = sov;
        // Construction fails outright when the entry has no repositories to resolve against.
        if (_sov.Repositories(loc).None())
        {
            throw new Exception($"Job Extra Repositories are none");
        }
#pragma warning disable CS8602 // Dereference of a possibly null reference.
        // The owning extra may be null, and then both refresh methods return without doing
        // anything.
        _ex = sovEX.JobPrice(_sov, _loc);
#pragma warning restore CS8602 // Dereference of a possibly null reference.
    }

    /// <summary>
    /// Recalc jobex price, job prices
    /// </summary>

    public async Task RefreshSOVRecalculate(bool recalcjob = true)
    {
        if (_ex is null)
            return;

        _ex.RecalcPrice();
        _ex.RefreshJobType();
        _ex.RecalcPercentComplete(_loc);
        await RefreshSOV();
        // The owning job is looked up from the extra; if none is found, job processing is skipped.
        if (recalcjob)
        {
            job? j = jobEX.Job(_ex, _loc);
            if (j is not null)
            {
                await _calculator.Process(j);
            }
        }
    }
    /// <summary>
    /// Updates the schedule of values for each jobex price
    /// </summary>
    public async Task RefreshSOV()
    {
        if (_ex is null)
            return;

        foreach (jobExtraPrice price in _ex.Prices)
        {
            // A new price view model is created for each price, and each update is awaited before
            // the next one starts.
            await new JobExtraPriceViewModel(price, _loc, _calculator).UpdateSOV(_ex, price);
        }
    }
}
