/*
 * Loads the active jobs from JobFunctionService inside Busy at construction and exposes them in
 * Jobs for binding.
 */
using Cards.Documents;
using Cards.Services;
using Dorririo.UI;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DorriRio.Jobs
{
    public class SelectJobViewModel : CardsViewModelBase
    {
        JobFunctionService _jservice;
        public SelectJobViewModel(JobFunctionService jservice, Calteto.Repository.ILocator loc) : base(loc) 
        {
            _jservice = jservice;
            Busy(LoadJobs);
        }

        private async Task LoadJobs()
        {
            // ToList materializes the result once, so later reads of Jobs do not re-enumerate the
            // service's sequence.
            this.Jobs = (await _jservice.ActiveJobs()).ToList();
        }
        IEnumerable<job> _jobs;
        public IEnumerable<job> Jobs
        {
            get { return _jobs; }
            set { Set(ref _jobs, value); }
        }
    }
}
