/*
 * Extension methods that open a purchase order, work order or shipper in a tab, given only its
 * number and the messenger that asks for it.
 */
using Cards.Documents;
using Cards.Material;
using DorriRio.Blazor;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio
  {
    public static class MaterialExtensions
    {
        /// <summary>
        /// Unlike the other two methods, this one resolves PoViewModel itself and throws when the
        /// locator returns null. It loads the order before PurchaseOrderHybridTab opens it.
        /// </summary>
        public static async Task OpenPOAsync(this IPurchaseOrder po, TMessenger caller)
        {
            var locator = caller.Locator;
            var vm = locator.Current.Resolve<PoViewModel>()
                ?? throw new InvalidOperationException("Could not resolve PoViewModel.");
            await vm.LoadPO(po.number);
            PurchaseOrderHybridTab.Open(vm, caller, locator);
        }

        public static async Task OpenWOAsync(this IWorkOrder wo, TMessenger caller)
        {
            await OpenTabMessage.Send<WorkOrderViewModel>(caller, async vm => await vm.LoadWO(wo.number));
        }

        public static async Task OpenShipperAsync(this IShipper b, TMessenger caller)
        {
            await OpenTabMessage.Send<ShipperViewModel>(caller, async vm => await vm.LoadShipper(b.number));
        }
    }
}
