using System;
using System.Collections.Generic;
using System.Linq;
using Cards.Documents;
using Cards.Services;

namespace Dorririo.UI.ViewModels
{
    /// <summary>
    /// The state of the purchase-order list: the paged query, the loaded window of rows,
    /// the active search, and the generation that scopes them.
    /// </summary>
    public sealed class PurchaseOrderListSession
    {
        private readonly List<purchaseorder> _orders = new();
        private int _generation;

        /// <summary>The rows loaded so far, in the page's and query's own order, no duplicates.</summary>
        public IReadOnlyList<purchaseorder> Orders => _orders;

        /// <summary>Incremented with every restart; work begun before a restart is stale.</summary>
        public int Generation => _generation;

        /// <summary>The query in progress, or <c>null</c> not yet started.</summary>
        public IPagedQuery<purchaseorder> Page { get; private set; }

        /// <summary>The active search, trimmed, or <c>null</c> when browsing the whole table.</summary>
        public string Filter { get; private set; }

        /// <summary>Whether the results are the result of a search rather than the whole table.</summary>
        public bool IsSearch => Filter != null;

        /// <summary>
        /// Applies the search text the user asked for. Reports whether the active search
        /// actually changed, so the caller only restarts the load when there is something new.
        /// </summary>
        public bool SetFilter(string filter)
        {
            // Blank or whitespace-only text means no search. For example, "  po " and "po" compare
            // equal after trimming and cause no restart.
            var normalised = string.IsNullOrWhiteSpace(filter) ? null : filter.Trim();
            if (string.Equals(Filter, normalised, StringComparison.Ordinal)) return false;
            Filter = normalised;
            Restart();
            return true;
        }

        /// <summary>
        /// Abandons the loaded window and begins a fresh generation, discarding any query
        /// still in flight for the old one.
        /// </summary>
        public void Restart()
        {
            // Bumping the generation first makes every PageFor and Accept call still holding the
            // old number refuse its work.
            _generation++;
            Page = null;
            _orders.Clear();
        }

        /// <summary>
        /// The query for <paramref name="generation"/>, built from the active filter on
        /// first request, or <c>null</c> when that generation is already stale.
        /// </summary>
        public IPagedQuery<purchaseorder> PageFor(int generation, Func<string, IPagedQuery<purchaseorder>> create)
        {
            // A caller that captured the generation before a restart gets null here rather than a
            // query built from the new filter.
            if (generation != _generation) return null;
            return Page ??= create(Filter);
        }

        /// <summary>
        /// Adds the rows of a completed load unless their generation is stale. A row already
        /// present is kept once, so the list never shows the same order twice.
        /// </summary>
        public bool Accept(int generation, IEnumerable<purchaseorder> loaded)
        {
            if (generation != _generation || loaded == null) return false;
            foreach (var order in loaded)
            {
                // This check scans the whole list for every incoming row, so a load of n rows into
                // a window of m costs about n times m comparisons. Null rows are dropped.
                if (order != null && !_orders.Any(existing => SameOrder(existing, order)))
                    _orders.Add(order);
            }
            return true;
        }

        /// <summary>
        /// Places an order this client created at the top of the loaded window, ahead of
        /// whatever the last sort put there, so the user sees their own work without
        /// hunting through thousands of rows.
        /// </summary>
        public void InsertFirst(purchaseorder order)
        {
            if (order == null) return;
            var existing = _orders.FindIndex(existing => SameOrder(existing, order));
            // The order is already at the top, so the list is left unchanged.
            if (existing == 0) return;
            // A copy found lower down is removed before the insert, so the order appears once. The
            // incoming instance replaces the loaded one.
            if (existing > 0) _orders.RemoveAt(existing);
            _orders.Insert(0, order);
        }

        /// <summary>
        /// Drops every loaded row whose id is not in <paramref name="ids"/>; rows are removed
        /// in place rather than restarted from the top.
        /// </summary>
        public void KeepIds(ISet<string> ids)
        {
            // Rows with no id are always dropped, even if the set contains an empty string.
            _orders.RemoveAll(order => string.IsNullOrEmpty(order.Id) || !ids.Contains(order.Id));
        }

        /// <summary>
        /// Two rows match when they are the same instance, or when the second has a non-empty id
        /// equal to the first's. A row without an id only matches itself, so two id-less copies of
        /// one order are both kept.
        /// </summary>
        private static bool SameOrder(purchaseorder existing, purchaseorder order)
            => ReferenceEquals(existing, order)
               || (!string.IsNullOrEmpty(order.Id) && existing.Id == order.Id);
    }
}
