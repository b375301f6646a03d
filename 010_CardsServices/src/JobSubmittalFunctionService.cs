/*
 * Runs a jobSubmittal query with the criteria that AddSubmittalParameters takes from the given
 * parameters; FindAsync returns the query task directly instead of awaiting it.
 */
using Cards.Documents;
using Cards.Documents.Authorization;
using System.Collections.Generic;
using System.Threading.Tasks;
using Calteto.Repository;

namespace Cards.Services
{
    public class JobSubmittalFunctionService : QueryService<jobSubmittal>
    {
        public JobSubmittalFunctionService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc) { }

        public Task<IList<jobSubmittal>> FindAsync(JobSubmittalQueryParameters parameters)
        {
            return Query()
                .AddSubmittalParameters(parameters)
                .Execute();
        }
    }
}
