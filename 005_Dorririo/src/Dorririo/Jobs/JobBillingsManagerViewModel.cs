/*
 * Searches job billings by job number, paid state and date range, and exposes the results to a
 * view. The three filter properties hold the criteria. SearchBillingsAsync reads them through
 * GetBillingsAsync, stores the results in the shared repository and then replaces Billings, so
 * SaveBillings later writes any edits made to those stored items. JobBillingViewModel is a
 * read-only wrapper that passes through one billing's invoice number, description and amount.
 */
using Cards.Documents;
using Cards.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Calteto.Documents;
using Calteto.Repository;

namespace DorriRio.Jobs
{
    public class JobBillingsManagerViewModel : CardsViewModelBase
    {
        private JobBillingService bservice;
        private bool? paid;
        DateRange dates;
        string jobNo;
        /// <summary>
        /// Null until the first search completes.
        /// </summary>
        ObservableCollection<jobBilling>? billings;

        public JobBillingsManagerViewModel(JobBillingService bService, ILocator loc)
        : base(loc)
        {
            bservice = bService;
        }

        public override string DisplayName
        {
            get
            {
                return "Billings Manager";
            }
        }

        /// <summary>
        /// Reads JobNo, Paid and Dates at call time, so they must be set before a search starts.
        /// </summary>
        public async Task<IEnumerable<jobBilling>> GetBillingsAsync()
        {
            return await bservice.LoadSearch(this.JobNo, this.Paid, this.Dates);
        }

        public ObservableCollection<jobBilling>? Billings {
            get
            {
                return billings;
            }
            set
            {
                Set(ref billings, value);
            }
        }

        /// <summary>
        /// The found billings are stored in the repository, so saving it writes the edited ones.
        /// </summary>
        public Task SaveBillings() => Save();

        public void SearchBillings()
        {
            // Runs the async search through the base class Busy helper instead of awaiting it
            // here.
            Busy(SearchBillingsAsync);
        }
        public async Task SearchBillingsAsync()
        {
            var list = await GetBillingsAsync();
            // Storing comes first so the items shown are the same ones the repository will later
            // save.
            this.Repository.StoreItems(list);
            this.Billings = new ObservableCollection<jobBilling>(list);
        }

        public bool? Paid
        {
            get
            {
                return paid;
            }
            set
            {
                Set(ref paid, value);
            }
        }
        public string JobNo
        {
            get
            {
                return jobNo;
            }
            set
            {
                Set(ref jobNo, value);
            }
        }
        public DateRange Dates
        {
            get
            {
                return dates;
            }
            set
            {
                Set(ref dates, value);
            }
        }
    }

    public class JobBillingViewModel : PropertyChangedBase
    {
        private jobBilling b;

        public JobBillingViewModel(jobBilling b)
        {
            this.b = b;
        }
        /// <summary>
        /// Set separately; unlike the other properties it is not read from the wrapped billing.
        /// </summary>
        public string JobNumber { get; set; }
        public string InvoiceNumber
        {
            get
            {
                return b.InvoiceNumber;
            }
        }
        public string Description
        {
            get
            {
                return b.Description;
            }
        }
        public decimal Amount
        {
            get
            {
                return b.Amount;
            }
        }
    }
}
