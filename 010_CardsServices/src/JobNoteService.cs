/*
 * Fetches jobNote documents whose jobId field equals the given id. Both LoadJob overloads build
 * the same jobId filter; the second differs only in starting from the base Query overload that
 * takes the stamp.
 */
using Cards.Documents;
using Cards.Documents.Authorization;
using System;
using Calteto.Repository;
using Calteto.Services;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Cards.Services
{
    public class JobNoteService : QueryService<jobNote>
    {
        public JobNoteService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc) { }

        public async Task<IEnumerable<jobNote>> LoadJob(string jobId)
        {
            return await Query()
                .Add("jobId", jobId)
                .Execute();
        }

        public async Task<IEnumerable<jobNote>> LoadJob(string jobId, DateTime stamp)
        {
            return await Query(stamp)
                .Add("jobId", jobId)
                .Execute();
        }
    }
}
