/*
 * Loads the bidPin documents that belong to the signed-in user: LoadPins reads the current user
 * from the locator and runs a base-class query filtered on the userId field equal to that user's
 * Id.
 */
using Cards.Documents;
using Cards.Documents.Authorization;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Calteto.Repository;
using Calteto.Services;

namespace Cards.Services
{
    public class BidPinService : QueryService<bidPin>
    {
        public BidPinService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc) { }

        public async Task<IEnumerable<bidPin>> LoadPins()
        {
            var user = Locator.Current.CurrentUser();
            return await Query()
                .Add("userId", user.Id)
                .Execute();
        }
    }
}
