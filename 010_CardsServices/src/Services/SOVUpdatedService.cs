/*
 * Query service for jobExtraPrice documents that passes its token provider factory and locator
 * straight to the QueryService base.
 */
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;

namespace Cards.Services.Services
{
    public class SOVUpdatedService : QueryService<jobExtraPrice>
    {
        public SOVUpdatedService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc)
        {
        }

        public async Task UpdateSOV(jobExtra ex)
        { 
        

        }

        

    }
}
