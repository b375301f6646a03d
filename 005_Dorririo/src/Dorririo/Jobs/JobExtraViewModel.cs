/*
 * Wraps a job extra record and keeps its derived values current. The constructor takes the
 * repository's error service and locator, builds an SOV calculator, and throws if the extra has no
 * repositories. RefreshSOVRecalculate recomputes the extra's price, job type and percent complete,
 * then rebuilds each price's SOV. Unless told not to, it then reprocesses the parent job with the
 * same calculator.
 */
using Cards.Documents;
using Cards.Services;
using System.Threading.Tasks;
using Calteto.Documents;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Jobs
{
    public class JobExtraViewModel : PropertyChangedBase, IHaveLocator
    {
        private jobExtra _ex;
        private IMTypeMSizeCache sizeCache;
        private Calteto.Repository.ILocator _loc;
        private IRepository _rep;
        private MaterialPartCalculator _calculator;
        private Calteto.Services.IErrorService ErrorService;

        public Calteto.Repository.ILocator Locator => _loc;

        public JobExtraViewModel(jobExtra ex, IRepository rep, IMTypeMSizeCache cache)
        {
            ErrorService = rep.ErrorService();
            _rep = rep;
            _loc = rep.Locator;
            sizeCache = cache;

            _ex = ex;
            // One calculator instance is handed to every price view model built in RefreshSOV, so
            // price-level and job-level updates share it.
            _calculator = new SOVCalculator(_rep, sizeCache);

            // Throw if the extra has no repositories
            if (_ex.Repositories(_loc).None())
            {
                throw new System.Exception("Job Extra Repositories are none");
            }
        }

        public async Task RefreshSOVRecalculate(bool recalcjob = true)
        {
            jobEX.RecalcPrice(_ex);
            jobEX.RefreshJobType(_ex);
            jobEX.RecalcPercentComplete(_ex, Locator);
            // The SOV refresh runs only after the extra's own price, job type and percent complete
            // have been recomputed.
            await RefreshSOV();

            // Recalculate the parent job's costs
            if (recalcjob)
            {
                var job = Job();
                // If no parent job is found for the extra, the job recalculation is skipped
                // without error.
                if (job != null)
                {
                    await _calculator.Process(job);
                }
            }
        }

        private job Job()
        {
            return jobEX.Job(_ex, Locator);
        }

        public async Task RefreshSOV()
        {
            foreach (var item in _ex.Prices)
            {
                // Each call builds a fresh price view model per price entry, and none of them are
                // kept.
                var price = new JobExtraPriceViewModel(item, _loc, _calculator);
                await price.UpdateSOV(_ex, item);
            }
        }

        public void SetLocator(Calteto.Repository.ILocator locator)
        {
            // Only the locator is replaced; _rep and ErrorService still come from the
            // constructor's repository.
            this._loc = locator;
        }
    }
}
