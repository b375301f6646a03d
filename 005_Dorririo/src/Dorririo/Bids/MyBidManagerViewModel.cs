/*
 * Bid manager view model that narrows the shared base behaviour to the current user's recent bids
 * by supplying its own display name and starting query.
 */
using Cards.Documents;
using Cards.Services;
using System;
using System.ComponentModel;
using System.Web;
using System.Windows;
using Calteto.Repository;
using Calteto.Tools;
using System.Threading.Tasks;
using System.Runtime.Versioning;
using MudBlazor;

namespace DorriRio.Bids
{
    public class MyBidManagerViewModel : BidManagerBase
    {

        [SupportedOSPlatform("Windows")]
        public MyBidManagerViewModel(BidFunctionService service, BusinessFunctionService customers, JobFunctionService jobs, TMessenger messenger, MapService mapService, IUserLinkService users, ILocator loc) : base(service, customers, jobs, messenger, mapService, users, loc)
        {
        }

        public override string DisplayName => "My Bid Manager";


        /// <summary>
        /// The starting filter sets ActiveDays to 21 and the estimator to the current user's
        /// display name, so the first load is limited to that user's bids.
        /// </summary>
        protected override BidQueryParameters CreateInitialParameters()
        {

            var queryParameters = new BidQueryParameters
            {
                ActiveDays = 21,
                Estimator = User().DisplayName
            };
            return queryParameters;
        }


        /// <summary>
        /// Completes after a half-second delay and does nothing else.
        /// </summary>
        protected override async Task AfterInitialLoadAsync()
        {
            await Task.Delay(500);

        }
    }
}
