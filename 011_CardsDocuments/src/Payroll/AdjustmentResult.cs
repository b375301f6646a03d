using System.Collections.Generic;
using System.Linq;

namespace Cards.Documents.Payroll
{
    /// <summary>
    /// A container for timecard processing result.
    /// </summary>
    public partial class AdjustmentResult
    {
        /// <summary>
        /// Adds new items.
        /// </summary>
        /// <param name="cards">The cards.</param>
        public void AddNewItems(IEnumerable<timecardVM> cards)
        {
            // The first call adopts the sequence as-is, which can be null when a merged result has
            // none. Later calls concatenate lazily, so nothing is copied until the result is
            // enumerated.
            if (NewItems == null)
            {
                NewItems = cards;
            }
            else
            {
                NewItems = NewItems.Concat(cards ?? Enumerable.Empty<timecardVM>());
            }
        }

        /// <summary>
        /// Adds deleted items.
        /// </summary>
        /// <param name="cards">The cards.</param>
        public void AddDeletedItems(IEnumerable<timecardVM> cards)
        {
            if (DeletedItems == null)
            {
                DeletedItems = cards;
            }
            else
            {
                DeletedItems = DeletedItems.Concat(cards ?? Enumerable.Empty<timecardVM>());
            }
        }

        /// <summary>
        /// Adds current items.
        /// </summary>
        /// <param name="cards">The cards.</param>
        public void AddCurrentItems(IEnumerable<timecardVM> cards)
        {
            if (CurrentItems == null)
            {
                CurrentItems = cards;
            }
            else
            {
                CurrentItems = CurrentItems.Concat(cards ?? Enumerable.Empty<timecardVM>());
            }
        }

        /// <summary>
        /// Merges the specified result.
        /// </summary>
        /// <param name="res">The result.</param>
        public void Merge(AdjustmentResult res)
        {
            // Each collection is appended in order, and a duplicate card is kept twice rather than
            // removed.
            AddNewItems(res.NewItems);
            AddDeletedItems(res.DeletedItems);
            AddCurrentItems(res.CurrentItems);
        }

        /// <summary>
        /// Combines the specified current.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="added">The added.</param>
        /// <returns></returns>
        public static IEnumerable<timecardVM> Combine(IEnumerable<timecardVM> current, IEnumerable<timecardVM> added)
        {
            // A null current list is treated as empty and a null added list is ignored, so the
            // result is never null.
            var group = current ?? Enumerable.Empty<timecardVM>();
            if (added != null)
            {
                return group.Concat(added);
            }
            else
            {
                return group;
            }
        }
    }
}
