/*
 * Reads typed values from the root object of a System.Text.Json JsonDocument, falling back to an
 * empty string, zero or false when a property is missing or has another JSON kind. It also
 * converts between documents and objects. Serialization uses GenericsService.DocumentJsonOptions
 * when that is set, and deserialization is handed to GenericsService. Extension blocks add IsArray
 * and accessors for common document fields such as docType and id.
 */
using System.Text.Json;

namespace Calteto.Repository;

public static class JsonDocumentExtensions
{
    public static object Property(this JsonDocument doc, string name)
    {
        // Strings come back as string, any number as decimal (so 3 becomes 3m, not an int),
        // booleans as bool, and objects as the JsonElement itself. Arrays and null come back as
        // their raw JSON text, for example "[1,2]" or "null". A missing property gives null.
        if (doc.RootElement.TryGetProperty(name, out var prop))
            return prop.ValueKind switch
            {
                JsonValueKind.String => prop.GetString() ?? string.Empty,
                JsonValueKind.Number => prop.GetDecimal(),
                JsonValueKind.True or JsonValueKind.False => prop.GetBoolean(),
                JsonValueKind.Object => prop,
                _ => prop.GetRawText()
            };
        return null;
    }

    public static string StringProperty(this JsonDocument doc, string name)
    {
        if (doc.RootElement.TryGetProperty(name, out var prop) && prop.ValueKind == JsonValueKind.String)
            return prop.GetString() ?? string.Empty;

        return string.Empty;
    }

    public static int IntProperty(this JsonDocument doc, string name)
    {
        // GetInt32 throws FormatException when the number has a fraction or lies outside int
        // range, for example 2.5.
        if (doc.RootElement.TryGetProperty(name, out var prop) && prop.ValueKind == JsonValueKind.Number)
            return prop.GetInt32();

        return 0;
    }

    public static decimal DecimalProperty(this JsonDocument doc, string name)
    {
        if (doc.RootElement.TryGetProperty(name, out var prop) && prop.ValueKind == JsonValueKind.Number)
            return prop.GetDecimal();

        return 0m;
    }

    public static bool BoolProperty(this JsonDocument doc, string name)
    {
        if (doc.RootElement.TryGetProperty(name, out var prop))
            if (prop.ValueKind is JsonValueKind.True or JsonValueKind.False)
                return prop.GetBoolean();

        return false;
    }

    extension(JsonDocument doc)
    {
        public bool IsArray => doc.RootElement.ValueKind == JsonValueKind.Array;
    }

    public static IList<JsonDocument> CreateArray(this JsonDocument doc)
    {
        // Each array element is serialized again into its own JsonDocument. A non-array document
        // is returned as a one-item list holding the same instance, so either way the caller gets
        // a list.
        if (doc.IsArray)
        {
            var list = new List<JsonDocument>();
            foreach (var item in doc.RootElement.EnumerateArray())
            {
                var newdoc = JsonSerializer.SerializeToDocument(item);
                list.Add(newdoc);
            }

            return list;
        }

        return new List<JsonDocument> { doc };
    }

    public static bool ContainsKey(this JsonDocument doc, string prop)
    {
        return doc.RootElement.TryGetProperty(prop, out _);
    }

    public static IEnumerable<string> Keys(this JsonDocument doc)
    {
        var obj = doc.RootElement;
        // This is an iterator, so it reads nothing until enumerated. EnumerateObject then throws
        // InvalidOperationException if the root is not an object.
        foreach (var kv in obj.EnumerateObject())
            yield return kv.Name;
    }

    extension(JsonDocument doc)
    {
        public string docType
        {
            get
            {
                // TryGetProperty throws on a root that is not an object, so this check returns an
                // empty string for array or scalar documents instead.
                if (doc.RootElement.ValueKind != JsonValueKind.Object) return string.Empty;

                return doc.StringProperty("docType");
            }
        }

        public string CompanyId => doc.StringProperty("CompanyId");

        // Property lookup is case-sensitive, so this reads the lowercase "id" key, whereas
        // CompanyId reads its key with a capital C.
        public string Id => doc.StringProperty("id");

        public string name => doc.StringProperty("name");

        public string parentId => doc.StringProperty("parentId");
    }

    public static JsonDocument FromObject(this object cobj)
    {
        if (GenericsService.DocumentJsonOptions != null)
            return
                JsonSerializer.SerializeToDocument(cobj,
                    GenericsService
                        .DocumentJsonOptions);
        return JsonSerializer.SerializeToDocument(cobj);
    }

    public static object ToObject(this JsonDocument doc, Type objectType)
    {
        return GenericsService.Deserialize(doc, objectType);
    }

    public static T ToObject<T>(this JsonDocument doc)
    {
        return GenericsService.Deserialize<T>(doc);
    }
}
