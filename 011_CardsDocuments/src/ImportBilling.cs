/*
 * Bundles a jobBilling value with an OverwriteExisting flag and has no logic.
 */
using Calteto.Repository;

namespace Cards.Documents
{
    public class ImportBilling
    {
        public bool OverwriteExisting { get; set; }

        public jobBilling Billing { get; set; }
    }
}
