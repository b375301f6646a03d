using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Calteto.Repository;
using Calteto.Services;

namespace Cards.Documents
{
    public static class DocumentSyncNotice
    {
        //When the server notifies of a change, the cached copy is refreshed in place
        //from the updated copy, keeping local edits made since the remembered state.
        public static void Register()
        {
            SyncNoticeMerge.Apply = Apply;
            SyncNoticeMerge.RememberAccepted = DocumentEditBase.Remember;
        }

        public static bool Apply(IDocument cached, IDocument incoming)
        {
            // False means no merge happened: missing copies or differing runtime types are
            // rejected.
            if (cached == null || incoming == null || cached.GetType() != incoming.GetType())
                return false;
            //No remembered state - nothing to merge against.
            if (DocumentEditBase.Recall(cached) is not JsonObject base0)
                return false;
            try
            {
                JsonObject mine = null, incomingNode = null, updatedBase = null;
                //On the cached object's own thread
                DispatcherService.CurrentDispatcher.Invoke(() =>
                {
                    mine = JsonSerializerSerialize(cached);
                    incomingNode = JsonSerializerSerialize(incoming);
                    if (mine == null || incomingNode == null) return;
                    // The new basis starts as a copy of the old one and changes only where incoming
                    // values are taken or nested objects merged.
                    updatedBase = base0.DeepClone() as JsonObject ?? new JsonObject();
                    ApplyLevel(cached, incoming, base0, mine, incomingNode, updatedBase);
                });
                // If either copy fails to serialize, the cached copy is left untouched but still
                // reported as handled.
                if (mine == null || incomingNode == null) return true;
                //The accepted copy becomes the new common ground for later merges.
                DocumentEditBase.Remember(cached, updatedBase);
                return true;
            }
            catch (Exception e)
            {
                //Guarded: a failed merge is reported and must not propagate into the caller.
                ErrorServiceFactory.Current?.SendAsync(e);
                // Returns true even after a failure, so the caller treats the notice as handled.
                return true;
            }
        }

        private static JsonObject JsonSerializerSerialize(IDocument doc)
        {
            return JsonSerializer.SerializeToNode(doc, doc.GetType(), DocumentEditBase.Options) as JsonObject;
        }

        private static void ApplyLevel(object cached, object incoming, JsonObject baseObj, JsonObject mineObj, JsonObject incomingObj, JsonObject updatedBase)
        {
            //Notify only once the merged result is in place: changes made while
            //mapping are published after it ends.
            switch (cached)
            {
                case IDocument notified:
                    notified.PublishChangesAfterMapping();
                    notified.StartMapping();
                    break;
            }
            try
            {
                var changed = new List<(PropertyInfo prop, object value)>();
                //Properties changed only on the incoming side - set afterwards
                var sequenced = new List<(PropertyInfo prop, object value, string key, JsonNode updated)>();
                //Object properties present on all three sides - merged recursively
                var shared = new List<(object childCached, object childIncoming, JsonObject childBase,
                             JsonObject childMine, JsonObject childIncoming2, JsonObject childUpdated, string key)>();
                foreach (var prop in cached.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    // Indexers, read-only properties, ETag and JSON-ignored properties never take
                    // part in the merge.
                    if (prop.GetIndexParameters().Length > 0 || !prop.CanWrite) continue;
                    if (prop.Name == nameof(IDocument.ETag)) continue;
                    if (prop.GetCustomAttribute<JsonIgnoreAttribute>(true) != null) continue;
                    //Strings are single values; real collections are left as they are
                    var isList = typeof(IList).IsAssignableFrom(prop.PropertyType) &&
                                 prop.PropertyType != typeof(string);
                    if (isList) continue;
                    var key = prop.GetCustomAttribute<JsonPropertyNameAttribute>()?.Name ?? prop.Name;
                    baseObj.TryGetPropertyValue(key, out var baseValue);
                    mineObj.TryGetPropertyValue(key, out var mineValue);
                    incomingObj.TryGetPropertyValue(key, out var incomingValue);
                    // An object present on all three sides is merged property by property instead
                    // of being replaced whole.
                    if (mineValue is JsonObject mo && incomingValue is JsonObject io &&
                        baseValue is JsonObject bo && prop.PropertyType != typeof(string) &&
                        prop.GetValue(cached) is { } childC && prop.GetValue(incoming) is { } childI)
                    {
                        // The same child instance is recorded, so the final restore loop sees it
                        // unchanged and leaves it in place.
                        changed.Add((prop, childC));
                        var childUpdated = bo.DeepClone() as JsonObject ?? new JsonObject();
                        shared.Add((childC, childI, bo, mo, io, childUpdated, key));
                        continue;
                    }
                    // A local edit wins even when the incoming copy also changed; the basis keeps
                    // the old value, so the edit still counts as local next time.
                    if (!JsonNode.DeepEquals(mineValue, baseValue))
                    {
                        changed.Add((prop, prop.GetValue(cached)));
                    }
                    else if (!JsonNode.DeepEquals(mineValue, incomingValue))
                    {
                        // Taken only when there is no local edit and the incoming value differs.
                        sequenced.Add((prop, IncomingValue(prop, incoming, incomingValue), key, incomingValue));
                    }
                }
                //Each shared object merges against its own basis; its merged state is
                //recorded once that merge completes
                foreach (var (childCached, childIncoming, childBase, childMine, childIncoming2, childUpdated, childKey) in shared)
                {
                    ApplyLevel(childCached, childIncoming, childBase, childMine, childIncoming2, childUpdated);
                    // The child's basis is written only after its own merge has filled it.
                    updatedBase[childKey] = childUpdated;
                }
                foreach (var (prop, value, key, updated) in sequenced)
                {
                    // Incoming values are applied first; the restore loop below then puts local
                    // values back if a setter disturbed them.
                    prop.SetValue(cached, value);
                    updatedBase[key] = updated?.DeepClone();
                }
                foreach (var (prop, value) in changed)
                {
                    // Values are reassigned only where they now differ, avoiding needless change
                    // notifications.
                    if (!Equals(prop.GetValue(cached), value))
                        prop.SetValue(cached, value);
                }
            }
            finally
            {
                switch (cached)
                {
                    case IDocument notified:
                        // Runs in finally so mapping always ends, even when a setter throws.
                        notified.EndMapping();
                        break;
                }
            }
        }

        //The incoming value of a property is itself a recorded state: deserialize it
        //fresh rather than reusing the incoming object, so the cached side never shares
        //an instance with the incoming copy
        private static object IncomingValue(PropertyInfo prop, object incoming, JsonNode incomingValue)
        {
            // Strings, value types and JSON null are taken straight from the incoming object,
            // since no instance sharing is possible.
            if (prop.PropertyType == typeof(string) || prop.PropertyType.IsValueType || incomingValue == null)
                return prop.GetValue(incoming);
            return JsonSerializer.Deserialize(incomingValue, prop.PropertyType, DocumentEditBase.Options);
        }
    }
}
