/*
 * Keeps a log of status values for a parent document, where each entry records the locator's
 * system date, the user's email and id, and a quantity. AddNew appends an entry only when the log
 * is empty or the new status differs from the last entry's status, so setting the same status
 * again adds nothing. Previous and Next answer "what was the status around this date" by looking
 * for the nearest entry before or after the end of that day.
 */
using System;
using System.Linq;
using Calteto.Repository;

namespace Cards.Documents {
    public class HistoryCollection<T> : ObservableDocumentCollection<History<T>> {
        [System.Text.Json.Serialization.JsonConstructor]
        public HistoryCollection() : base() {
        }
        public HistoryCollection(IDocument doc, string prop) : base(doc, prop) { }
        public HistoryCollection(IDocument doc, string prop, string watchProperty) : this(doc, prop) {
            this.SetParentDoc(doc, prop, watchProperty);
        }
        public void AddNew(T item, ILocator loc, int quan = 1) {
            AddNew(item, quan, loc);
        }
        public void AddNew(T item, ILocator loc) {
            AddNew(item, 1, loc);
        }
        /// <summary>
        /// Equals here is the static object.Equals, so null statuses compare without throwing. For
        /// example, if the last entry is HOLD, adding HOLD again is dropped along with its
        /// quantity, while adding any other value appends.
        /// </summary>
        public void AddNew(T item, int quan, ILocator loc) {
            var u = loc.GetUser();
            if (Count == 0) {
                AddEntry(item, quan, u, loc);
                return;
            }
            var last = this.LastOrDefault();
            if (last != null && !Equals(item, last.status)) {
                AddEntry(item, quan, u, loc);
            }
        }
        //return the status that existed at the given date
        public T Previous(DateTime date) {
            //date should be inclusive
            var d = date.AddDays(1).Date;
            // Picks the latest entry stamped no later than that midnight, or default(T) when every
            // entry is later or the log is empty.
            var found = this.Where(p => p.date <= d).OrderByDescending(p => p.date).FirstOrDefault();
            if (found == null) {
                return default(T);
            }
            return found.status;
        }
        //return the status that existed after the given date
        public T Next(DateTime date) {
            //date should be inclusive
            var d = date.AddDays(1).Date;
            // Picks the earliest entry from the following day onward, or default(T) when there is
            // none.
            var found = this.Where(p => p.date > d).OrderBy(p => p.date).FirstOrDefault();
            if (found == null) {
                return default(T);
            }
            return found.status;
        }
        /// <summary>
        /// A null user leaves both user fields null. The method returns true in every case.
        /// </summary>
        private bool AddEntry(T item, int quan, user u, ILocator loc) {
            History<T> h = new History<T>();
            h.date = loc.SystemDate;
            h.quan = quan;
            h.status = item;
            h.user = u?.Email ?? null;
            h.userId = u?.Id ?? null;
            base.Add(h);
            return true;
        }
    }
}
