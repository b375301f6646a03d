namespace Dorririo.UI.Shell;

using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// Source-generated JSON reads and writes for <see cref="QuickSearchSettings"/>.
/// </summary>
[JsonSourceGenerationOptions(WriteIndented = true, PropertyNameCaseInsensitive = true)]
[JsonSerializable(typeof(QuickSearchSettings))]
public sealed partial class QuickSearchSettingsJsonContext : JsonSerializerContext;

/// <summary>Storage key and helpers for <see cref="QuickSearchSettings"/>.</summary>
public static class QuickSearchSettingsJson
{
    /// <summary>Storage key for the settings.</summary>
    public const string StorageKey = "dorririo.searchSettings";

    /// <summary>Serialize to indented JSON.</summary>
    public static string Serialize(QuickSearchSettings settings) =>
        JsonSerializer.Serialize(settings, QuickSearchSettingsJsonContext.Default.QuickSearchSettings);

    /// <summary>
    /// Parse, falling back to the defaults when the text is empty or holds
    /// no settings object.
    /// </summary>
    public static QuickSearchSettings Deserialize(string json) =>
        DeserializeOrNull(json) ?? new QuickSearchSettings();

    /// <summary>
    /// Parse, or null when the text is empty or holds no settings object.
    /// </summary>
    public static QuickSearchSettings? DeserializeOrNull(string json)
    {
        // Blank or whitespace text would make the serializer throw, so it is treated as absent
        // rather than as an error.
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        // Text that is the JSON literal null yields null here; malformed JSON still throws
        // JsonException.
        return JsonSerializer.Deserialize(json, QuickSearchSettingsJsonContext.Default.QuickSearchSettings);
    }
}
