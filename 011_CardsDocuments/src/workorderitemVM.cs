/*
 * Adds heat number and a read-only display description to the order item view model for work order
 * items, forwarding both to the wrapped document.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Calteto.Repository;
using System.Text.Json.Serialization;
using Microsoft.Extensions.DependencyInjection;

namespace Cards.Documents
{
    public class workorderitemVM : orderitemVM<workorderitem>, IWorkOrderItemVM
    {
        public workorderitemVM(workorderitem doc, ILocator loc) : base(doc, loc)
        {
        }
        /// <summary>
        /// ActivatorUtilities uses this locator-only constructor when it creates the view model;
        /// the other constructor wraps a document that already exists.
        /// </summary>
        [ActivatorUtilitiesConstructor]

        public workorderitemVM(ILocator loc) : base(loc)
        {
        }

        public string DisplayDescription
        {
            get => doc.DisplayDescription;
        }
        public string heatnumber
        {
            get { return doc.heatnumber; }
            set { doc.heatnumber = value; }
        }
    }
}
