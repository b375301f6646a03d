/*
 * Turns a document kind and search key into a document id by running a search limited to that
 * kind. It returns the id of the first result whose type label and number match the key. Scope
 * keys come back unchanged. A blank key, None or PurchaseOrder gives null. Any failure is logged
 * and also yields null.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Services;
using Calteto.Repository;

namespace Dorririo.UI.Shell
{
    /// <summary>Resolves a document's id from its search key and kind. Scopes are addressed by the key itself; purchase orders are not resolved here.</summary>
    public sealed class SearchShellDocumentResolver : IShellDocumentResolver
    {
        private readonly SearchService search;

        public SearchShellDocumentResolver(SearchService search)
        {
            this.search = search;
        }

        public async Task<string> ResolveIdAsync(ShellDocumentKind kind, string key)
        {
            // These cases return before any search runs. A whitespace key such as " " yields null,
            // just like an empty one.
            if (string.IsNullOrWhiteSpace(key) || kind == ShellDocumentKind.None || kind == ShellDocumentKind.PurchaseOrder) return null;
            if (kind == ShellDocumentKind.Scope) return key;

            try
            {
                SearchTypes types = new SearchTypes();

                switch (kind)
                {
                    // Only the flag for the requested kind is set, so the search covers one
                    // document kind.
                    case ShellDocumentKind.Job: types.Jobs = true; break;
                    case ShellDocumentKind.Bid: types.Bids = true; break;
                    case ShellDocumentKind.WorkOrder: types.WOs = true; break;
                    case ShellDocumentKind.Shipper: types.Shippers = true; break;
                    default: return null;
                }

                // Each label is compared for exact, case-sensitive equality with
                // SearchWrapper.DocType. A work order row is accepted only when its DocType is
                // "Work Order", with the space.
                string docType = kind == ShellDocumentKind.Job ? "Job"
                               : kind == ShellDocumentKind.Bid ? "Bid"
                               : kind == ShellDocumentKind.WorkOrder ? "Work Order"
                               : kind == ShellDocumentKind.Shipper ? "Shipper"
                               : "";

                QueryResults<JsonDocument> results = await search.Search(key, types);

                // When the results or their Items are null, the loop runs over an empty list and
                // falls through to null.
                foreach (JsonDocument json in results?.Items ?? new System.Collections.Generic.List<JsonDocument>())
                {
                    object document = GenericsService.AsDocument(json);
                    if (document == null) continue;

                    SearchWrapper row = new SearchWrapper(document);
                    // The number match ignores case, so key "b-1042" accepts a bid numbered
                    // "B-1042". Matching rows with a blank Id are skipped, and the search moves on
                    // to later rows.
                    if (row.DocType == docType && string.Equals(row.Number, key, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(row.Id))
                    {
                        return row.Id;
                    }
                }
            }
            catch (Exception ex)
            {
                // Never throw into navigation; a failed lookup simply resolves to no id.
                Console.WriteLine("Document id lookup failed: " + ex.Message);
            }

            // Reached when nothing matches or the lookup threw.
            return null;
        }
    }
}
