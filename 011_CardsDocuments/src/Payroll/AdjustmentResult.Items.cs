/*
 * Gives the partial AdjustmentResult three settable timecardVM sequences, each null until
 * assigned.
 */
using System.Collections.Generic;

namespace Cards.Documents.Payroll
{
    public partial class AdjustmentResult
    {
        public IEnumerable<timecardVM> NewItems { get; set; }

        public IEnumerable<timecardVM> DeletedItems { get; set; }

        public IEnumerable<timecardVM> CurrentItems { get; set; }
    }
}
