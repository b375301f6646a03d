using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Calteto.Repository
{
    /// <summary>
    /// Shields a locally open document from sync notices while the user has unsaved changes.
    /// Acquire one (via <see cref="Hold"/>) when a document is loaded into an open form, keep
    /// it disposed once the document is saved, committed, or abandoned. While held, a sync
    /// notice for that document cannot be merged into it - the notice is set aside (only the
    /// newest one per document is kept) and replayed through SyncItem when the hold is
    /// released, where the document is merged or blocked as the normal rules require.
    /// Documents untouched since last sync are refreshed from the cache without any hold, and
    /// a notice that arrives while no hold exists stays in the cache for the next open.
    /// </summary>
    public static class SyncNoticeHold
    {
        /// <summary>
        /// Gate guards Holds and Waiting together, so a defer cannot slip between a release's count
        /// check and its flush.
        /// </summary>
        private static readonly object Gate = new object();
        private static readonly Dictionary<string, int> Holds = new Dictionary<string, int>(StringComparer.Ordinal);
        private static readonly Dictionary<string, (DateTime timestamp, Action action)> Waiting =
            new Dictionary<string, (DateTime timestamp, Action action)>(StringComparer.Ordinal);

        /// <summary>
        /// Take a hold on a document id. Dispose the returned Lease to release it.
        /// </summary>
        public static IDisposable Hold(string id)
        {
            if (string.IsNullOrEmpty(id))
                return Lease.None;

            lock (Gate)
            {
                // Holds are counted. When two forms hold the same id, both must release before any
                // replay happens.
                Holds[id] = Holds.TryGetValue(id, out var n) ? n + 1 : 1;
            }
            return new Lease(id);
        }

        /// <summary>
        /// True while the document id has at least one hold outstanding.
        /// </summary>
        public static bool IsHeld(string id)
        {
            if (string.IsNullOrEmpty(id))
                return false;

            lock (Gate)
            {
                return Holds.ContainsKey(id);
            }
        }

        /// <summary>
        /// If a sync notice for an identical document arrives while a hold is outstanding,
        /// set the notice aside (newest kept per document) instead of merging, and replay it
        /// via the supplied action when the hold is released.
        /// </summary>
        internal static bool TryDefer<T>(T item, Action<T> replay) where T : class, IDocument
        {
            var id = item?.Id;
            if (string.IsNullOrEmpty(id))
                return false;

            lock (Gate)
            {
                if (!Holds.ContainsKey(id))
                    return false;

                // Only the newest notice is kept. An equal timestamp replaces the earlier one.
                if (!Waiting.TryGetValue(id, out var existing) || item.timestamp >= existing.timestamp)
                    Waiting[id] = (item.timestamp, () => replay(item));
                return true;
            }
        }

        private static void Release(string id)
        {
            Action flush = null;
            lock (Gate)
            {
                // Releasing an id that has no hold does nothing.
                if (!Holds.TryGetValue(id, out var n))
                    return;
                if (n > 1)
                {
                    Holds[id] = n - 1;
                    return;
                }
                Holds.Remove(id);
                if (Waiting.Remove(id, out var w))
                    flush = w.action;
            }
            // Replay runs outside the lock because it re-enters SyncItem, which calls TryDefer and
            // takes Gate again. If a new hold was taken in the meantime, the notice is deferred
            // again.
            flush?.Invoke();
        }

        private sealed class Lease : IDisposable
        {
            public static readonly IDisposable None = new Lease(null);
            private readonly string _id;
            private int _released;

            public Lease(string id)
            {
                _id = id;
            }

            public void Dispose()
            {
                // The exchange makes Dispose idempotent. A second dispose would otherwise
                // decrement a count that belongs to another lease.
                if (_id == null || Interlocked.Exchange(ref _released, 1) == 1)
                    return;
                Release(_id);
            }
        }
    }
}
