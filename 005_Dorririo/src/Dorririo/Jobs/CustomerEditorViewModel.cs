/*
 * Edits customer records and lets the user fold one customer into another. Merge checks rights,
 * then fills a CustomerMergerView with the current customer as the survivor and every business
 * from the repository, sorted by name. On OK it runs MergeCustmers under Busy, which asks the
 * prospect service to merge and drops the old record from the repository only when the merge
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Cards.Documents;
using Cards.Services;
using Calteto.Repository;

namespace DorriRio.Jobs
{
    public class CustomerEditorViewModel : ProspectEditorViewModelBase
    {
        public CustomerEditorViewModel(BusinessFunctionService service, ILocator loc) : base(service, loc)
        {


        }

        public override string DisplayName
        {
            get
            {
                // Casts Prospect to prospect so the title can show its name; with no current item
                // the null-conditional leaves just the prefix.
                return "Customers: " + ((prospect)Prospect)?.name;
            }

        }

        protected override void CurrentItemChanged()
        {
            base.CurrentItemChanged();
            // The title depends on the current item, so bindings must be told to read it again
            // after each change.
            RaisePropertyChanged(nameof(DisplayName));
        }

        protected override BusinessType BusinessType => BusinessType.Customer;
        
        public void Merge()
        {
            if (!BusinessMerge.HasDualRoleMergeRights(Locator.Current.CurrentUser(), Prospect, null))
            {
                MessageBox.Show(
                    "Merging a customer that is also a vendor needs both Customers and Vendors edit rights.",
                    "Merge", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            var me = new CustomerMergerView();
            me.NewCustomer = Prospect;
            me.Customers = Repository.Items<business>().OrderBy(c => ((prospect)c).name);
            if (me.NewCustomer != null)
            {
                DialogViewModel.ShowViewOkCancel(me, Locator, () =>
                {
                    // Nothing happens when no record was picked or the survivor itself was picked,
                    // so a record is never merged into itself.
                    if(me.OldCustomer != null && me.OldCustomer != me.NewCustomer)
                    {
                        Busy(MergeCustmers(me.NewCustomer, me.OldCustomer));
                    }
                });
            }
        }

        private async Task MergeCustmers(business newCustomer, business oldCustomer)
        {
            var result = await _prospectService.MergeAsync(newCustomer, oldCustomer);
            if (result.Succeeded)
            {
                // Because removal happens only on success, the old customer stays listed when the
                // service refuses; the message box reports either outcome.
                Repository.Remove(oldCustomer);
            }
            MessageBox.Show(result.Message,"Merge", MessageBoxButton.OK, 
                result.Succeeded ? MessageBoxImage.Information : MessageBoxImage.Error); 
        }

    }
}
