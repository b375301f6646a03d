/*
 * A timecard view model that adds the jobcode list and redeclares DtCost.
 */
using System.Collections.Generic;
using Cards.Documents;
using Calteto.Repository;
namespace Cards.Documents
{
    public interface ITimecardVM : IDocumentVM, ITimecard
    {
        public IEnumerable<jobcode> AllCodes { get; }
        /// <summary>
        /// The new keyword hides ITimecard.DtCost; one public property on an implementing class
        /// satisfies both.
        /// </summary>
        public new decimal DtCost { get; set; }
    }
}
