/*
 * Keeps a JSON snapshot of each document object's last loaded or saved state. The snapshots sit in
 * a weak table, so each one lives only as long as its document. Snapshots are taken by serializing
 * with the Cosmos options through the current dispatcher. Recall hands out deep copies. The static
 * constructor assigns Remember to DocumentEtag.RememberSaved, so that hook exists only once this
 * class has first been used.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using Calteto.Repository;

namespace Cards.Documents;

/// <summary>
/// The unchanged server copy of each document loaded in this app session.
/// </summary>
public static class DocumentEditBase
{
    private sealed class Slot
    {
        public JsonNode Node { get; set; } = new JsonObject();
    }

    /// <summary>
    /// Keyed by object identity, so two equal but distinct document objects keep separate
    /// baselines.
    /// </summary>
    private static readonly ConditionalWeakTable<IDocument, Slot> Bases = new();
    /// <summary>
    /// Set while a snapshot is being serialized, so Remember calls raised during that serialization
    /// are ignored instead of nesting.
    /// </summary>
    private static readonly AsyncLocal<bool> Snapshotting = new();

    public static JsonSerializerOptions Options { get; } = CosmosJsonOptions.Create();

    static DocumentEditBase()
    {
        DocumentEtag.RememberSaved = Remember;
    }

    /// <summary>Pin the baseline for a document just loaded or saved.</summary>
    public static void Remember(IDocument doc)
    {
        if (doc == null || Snapshotting.Value) return;
        DispatcherService.CurrentDispatcher.Invoke(() => RememberOnThisThread(doc));
    }

    private static void RememberOnThisThread(IDocument doc)
    {
        if (Snapshotting.Value) return;
        Snapshotting.Value = true;
        try
        {
            // A serialization failure is swallowed and leaves any earlier baseline in place. A
            // null node stores nothing.
            if (JsonSerializer.SerializeToNode(doc, doc.GetType(), Options) is { } node)
            {
                Store(doc, node);
            }
        }
        catch
        {
        }
        finally
        {
            Snapshotting.Value = false;
        }
    }

    /// <summary>Remember a baseline already captured from a document read by projection.</summary>
    public static void Remember(IDocument doc, JsonNode snapshot)
    {
        // Stores the given snapshot directly, with no serialization and no dispatcher hop.
        if (doc == null || snapshot == null) return;
        Store(doc, snapshot);
    }

    /// <summary>The remembered unchanged server shape.</summary>
    public static JsonNode? Recall(IDocument doc)
    {
        if (doc == null || !Bases.TryGetValue(doc, out var slot)) return null;
        // Returns a copy so callers cannot alter the stored baseline.
        return slot.Node.DeepClone();
    }

    private static void Store(IDocument doc, JsonNode node)
    {
        // Copied first so later edits to the caller's node do not reach the baseline. An existing
        // slot is overwritten rather than added again.
        var baseline = node.DeepClone();
        if (Bases.TryGetValue(doc, out var slot)) slot.Node = baseline;
        else Bases.Add(doc, new Slot { Node = baseline });
    }
}
