/*
 * Builds a new options object on every call for reading and writing document items. Property names
 * stay exactly as declared, duplicate JSON properties are accepted, nulls are written out, and all
 * DateTime values go through the document date converters.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Cards.Documents;

/// <summary>Serializer options for Cosmos document items.</summary>
public static class CosmosJsonOptions
{
    public static JsonSerializerOptions Create() => new()
    {
        PropertyNamingPolicy = null,
        AllowDuplicateProperties = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.Never,
        Converters =
        {
            new NullableDocumentDateConverter(),
            new DocumentDateConverter()
        }
    };
}
