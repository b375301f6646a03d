/*
 * View model for the "Bid Manager" screen: it hands all its services to BidManagerBase and
 * overrides that base class's hooks for the first query parameters and for the step after the
 * first load.
 */
using Dorririo.ViewModels;
using Cards.Documents;
using Cards.Services;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Bids
{
    public class BidManagerViewModel : BidManagerBase
    {
        [SupportedOSPlatform("Windows")]
        public BidManagerViewModel(BidFunctionService service,
                            BusinessFunctionService customers,
                            JobFunctionService jobs,
                            TMessenger messenger,
                            MapService mapService,
                            Cards.Services.IUserLinkService users,
                            ILocator loc) : base(service, customers, jobs, messenger, mapService, users, loc)
        { }

        public override string DisplayName => "Bid Manager";

        protected override BidQueryParameters CreateInitialParameters()
        {
            // The first query shows active bids only.
            return new BidQueryParameters() { Active = true };
        }

        protected override Task AfterInitialLoadAsync()
        {
            // After the first load it only waits 500 ms and does nothing else.
            return Task.Delay(500);
        }
    }
}
