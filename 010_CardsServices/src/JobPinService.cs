/*
 * Loads the jobPin documents of the signed-in user: the current user comes from the locator, and
 * the base-class query is filtered on userId equal to that user's Id.
 */
using Cards.Documents;
using Cards.Documents.Authorization;
using System;
using System.Collections.Generic;
using Calteto.Repository;
using System.Threading.Tasks;
using Calteto.Services;
using System.Net.Http;

namespace Cards.Services
{
    public class JobPinService : QueryService<jobPin>
    {
        public JobPinService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc) { }

        public async Task<IEnumerable<jobPin>> LoadPins()
        {
            var user = Locator.Current.CurrentUser();
            return await Query()
                .Add("userId", user.Id)
                .Execute();
        }
    }
}
