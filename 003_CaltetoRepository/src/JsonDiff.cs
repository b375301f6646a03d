/*
 * Compares two JSON texts and returns only what changed, as JSON. Objects are walked key by key
 * over the union of both key sets. Arrays and scalar values are compared whole by their serialized
 * text and replaced by the new value.
 */
using System.Linq;
using System.Text.Json.Nodes;

namespace Calteto.Repository
{
    /// <summary>
    /// Generates a JSON object of the changed properties between 2 objects (nested objects keep their nesting)
    /// </summary>
    public class JsonDiff
    {
        public JsonDiff(string oldObject, string newObject)
        {
            OldValue = oldObject;
            NewValue = newObject;
        }


        public string OldValue { get; }
        public string NewValue { get; }

        public string Compare()
        {
            var oldNode = ParseNode(OldValue);
            var newNode = ParseNode(NewValue);

            // No difference gives "{}". A difference whose value is null serializes as "null";
            // this happens when the new text is blank or JSON null while the old one was not.
            return TryGetDifference(oldNode, newNode, out var difference)
            ? difference?.ToJsonString() ?? "null"
            : "{}";
        }

        private static JsonNode ParseNode(string value)
        {
            return string.IsNullOrWhiteSpace(value)
                ? null
                : JsonNode.Parse(value);
        }

        private static bool TryGetDifference(
            JsonNode oldNode,
            JsonNode newNode,
            out JsonNode? diff)
        {
            if (oldNode == null && newNode == null)
            {
                diff = null;
                return false;
            }

            // An added value, or a whole new document, is copied in full. DeepClone is needed
            // because a JsonNode can have only one parent, and newChild still belongs to
            // newObject.
            if (oldNode == null)
            {
                diff = newNode?.DeepClone();
                return true;
            }

            // A removed value is recorded as an explicit null under its key. A property holding
            // JSON null reads the same as a missing one, so null to null counts as no change.
            if (newNode == null)
            {
                diff = null;
                return true;
            }

            if (oldNode is JsonObject oldObject &&
                newNode is JsonObject newObject)
            {
                var changed = new JsonObject();

                // For example, old {"a":1,"b":{"c":2,"d":3}} and new {"a":1,"b":{"c":5}} give
                // {"b":{"c":5,"d":null}}.
                var allKeys = oldObject
                    .Select(kvp => kvp.Key)
                    .Union(newObject.Select(kvp => kvp.Key));

                foreach (var key in allKeys)
                {
                    oldObject.TryGetPropertyValue(key, out var oldChild);
                    newObject.TryGetPropertyValue(key, out var newChild);

                    if (TryGetDifference(oldChild, newChild, out var childDiff))
                    {
                        changed[key] = childDiff;
                    }
                }

                if (changed.Count == 0)
                {
                    diff = null;
                    return false;
                }

                diff = changed;
                return true;
            }

            if (oldNode.ToJsonString() == newNode.ToJsonString())
            {
                diff = null;
                return false;
            }

            diff = newNode.DeepClone();
            return true;
        }
    }
}
