/*
 * Loads the single JobTypes document: Load takes the first result of an unfiltered query and, when
 * there is none, returns a fresh one from New that has a new id but is not saved here.
 */
using Cards.Documents;
using Cards.Documents.Authorization;
using System;
using System.Threading.Tasks;
using System.Linq;
using Calteto.Repository;

namespace Cards.Services
{
    public class JobTypesService : QueryService<JobTypes>
    {
        public JobTypesService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc) { }

        public async Task<JobTypes> Load()
        {
            return (await Query().Execute()).FirstOrDefault() ?? New();
        }

        public JobTypes New()
        {
            var nn = new JobTypes();
            nn.SetNewId();
            return nn;
        }
    }
}
