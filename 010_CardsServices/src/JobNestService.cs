/*
 * Fetches jobNest documents through the base query service, filtering on the jobId field;
 * LoadJob's parameter is named bidId, but its value is matched against jobId.
 */
using Cards.Documents;
using Cards.Documents.Authorization;
using System;
using System.Collections.Generic;
using Calteto.Repository;
using System.Threading.Tasks;
using System.Net.Http;

namespace Cards.Services
{
    public class JobNestService : QueryService<jobNest>
    {
        public JobNestService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc) { }

        public async Task<IEnumerable<jobNest>> LoadJob(string bidId)
        {
            return await Query()
                .Add("jobId", bidId)
                .Execute();
        }


    }
}
