using Cards.Micro;

namespace DorriRio.Controls {

    /// <summary>
    /// a little extender for the SchedulerItem and SchedulerColumn
    /// to find their parents. I don't add this as a method onto those
    /// classes so I can extend it later.
    /// </summary>
    public static class SchedulerEX {

        /// <summary>
        /// Returns null when the item has no Scheduler ancestor, such as before it is placed in a
        /// tree.
        /// </summary>
        public static Scheduler? Scheduler(this SchedulerItem si) {
            return si.FindAncestor<Scheduler>();
        }

        /// <summary>
        /// Same lookup for a column; null when no Scheduler encloses it.
        /// </summary>
        public static Scheduler? Scheduler(this SchedulerColumn sc) {
            return sc.FindAncestor<Scheduler>();
        }
    }
}
