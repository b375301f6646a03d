using System;
using System.Threading;

namespace Cards.Services
{
    /// <summary>
    /// Counts records a read skipped over because they could not be read, so that a report can say
    /// that it left records out. <see cref="Skipped"/> gives the count.
    /// </summary>
    /// <remarks>
    /// Scoped with <see cref="System.Threading.AsyncLocal{T}"/>. Scopes nest: a skipped row is counted
    /// by every scope above it.
    /// </remarks>
    public sealed class UnreadableRowScope: IDisposable
    {
        private static readonly AsyncLocal<UnreadableRowScope> current = new AsyncLocal<UnreadableRowScope>();

        private readonly UnreadableRowScope _parent;
        private int _skipped;

        private UnreadableRowScope(UnreadableRowScope parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Opens a scope that counts unreadable rows. Nested inside an enclosing scope it gets its own
        /// count; the rows it skips are counted by every scope on the way up.
        /// </summary>
        public static UnreadableRowScope Begin()
        {
            var scope = new UnreadableRowScope(current.Value);
            current.Value = scope;
            return scope;
        }

        /// <summary>How many records were skipped inside this scope.</summary>
        public int Skipped => Volatile.Read(ref _skipped);

        /// <summary>The sentence to show after a report, or <c>null</c> when nothing was skipped.</summary>
        public string ReportWarning => UnreadableRows.ReportWarning(Skipped);

        internal static void Add(int count)
        {
            for (var scope = current.Value; scope != null; scope = scope._parent)
                Interlocked.Add(ref scope._skipped, count);
        }

        public void Dispose()
        {
            if (ReferenceEquals(current.Value, this))
                current.Value = _parent;
        }
    }

    public static class UnreadableRows
    {
        public static string ReportWarning(int skipped)
        {
            if (skipped <= 0)
                return null;

            return skipped == 1
                ? "1 record couldn't be read and was left out of this report."
                : $"{skipped} records couldn't be read and were left out of this report.";
        }
    }
}
