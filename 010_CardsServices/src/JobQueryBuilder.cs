/*
 * Holds a job query that the filter extension methods narrow step by step. Build passes each
 * parameter field to its filter in a fixed order and returns the result, so Query must be set
 * first; Execute turns true once any filter applies.
 */
using Cards.Documents;
using System.Linq;

namespace Cards.Services
{
    public class JobQueryBuilder
    {
        private IQueryable<job> _query;
        public IQueryable<job> Query
        {
            get { return _query; }
            set
            {
                _query = value;
            }
        }
        public bool Execute { get; set; } = false;

        public IQueryable<job> Build(JobQueryParameters p)
        {
            return this
                .Active(p.Active)
                .ActiveYear(p.ActiveYear)
                .UnBilled(p.UnBilled)
                .Flagged(p.Flagged)
                .Customer(p.Customer)
                .Number(p.Number)
                .Name(p.Name)
                .Address(p.Address)
                .Date(p.Date)
                .DateReceived(p.ReceivedDate)
                .Status(p.Status)
                .Query;
        }
    }
}
