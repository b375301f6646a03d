/*
 * Reads and writes DateTime values in document JSON. DocumentDateJson accepts null, whole numbers,
 * numeric strings and date text: numbers go to a legacy decoder, and values are written back as
 * round-trip ISO text with control characters removed. WallClockDate handles field-ticket times
 * that must keep their recorded clock reading. It tries its own text parse first, falls back to
 * the shared reader, and always returns and writes an Unspecified-kind value. The converters are
 * thin adapters over these helpers, and the nullable ones map null, absent and blank strings to
 * null.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Calteto.Tools;

namespace Cards.Documents;

/// <summary>
/// Reads Cosmos document dates from legacy numbers, numeric strings or ISO
/// text and writes them as ISO text. Raw Cosmos epoch-like strings are
/// decoded, not compared lexicographically.
/// </summary>
internal static class DocumentDateJson
{
    /// <summary>
    /// The "o" format keeps the Kind: Utc values end in Z, Local values carry their offset, and
    /// Unspecified values have no suffix.
    /// </summary>
    internal static string ToIsoString(DateTime value) =>
        StripControlCharacters(value.ToString("o", CultureInfo.InvariantCulture));

    /// <summary>
    /// Drops every character below space (U+0000 to U+001F). The first scan returns the same string
    /// when there is nothing to remove, so the common case allocates nothing.
    /// </summary>
    internal static string StripControlCharacters(string text)
    {
        bool needsSanitizing = false;
        foreach (char c in text)
        {
            if (c < ' ')
            {
                needsSanitizing = true;
                break;
            }
        }

        if (!needsSanitizing) return text;

        var builder = new StringBuilder(text.Length);
        foreach (char c in text)
        {
            if (c >= ' ') builder.Append(c);
        }

        return builder.ToString();
    }

    /// <summary>
    /// Null or an absent token gives default(DateTime), not an error. Numbers and numeric strings
    /// are decoded as legacy numbers, other strings must parse as dates, and any other token throws
    /// JsonException.
    /// </summary>
    internal static DateTime ReadDateTime(ref Utf8JsonReader reader)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.None:
            case JsonTokenType.Null:
                return default;
            case JsonTokenType.Number:
                // Fractional or out-of-range numbers fail here and are reported with their raw
                // JSON text.
                if (!reader.TryGetInt64(out long legacyNumber))
                {
                    throw new JsonException("Cannot deserialize date from number: " +
                        System.Text.Encoding.UTF8.GetString(reader.ValueSpan));
                }

                return DecodeLegacyNumber(legacyNumber);
            case JsonTokenType.String:
                string? stringValue = reader.GetString();
                if (string.IsNullOrWhiteSpace(stringValue)) return default;
                stringValue = StripControlCharacters(stringValue);
                // Checked again because a string made only of control characters becomes empty
                // after stripping.
                if (string.IsNullOrWhiteSpace(stringValue)) return default;

                // Some legacy/Cosmos writes can leave date leaves as numeric
                // strings. Decode those structurally instead of comparing with
                // a lexicographic "future date" heuristic.
                if (long.TryParse(stringValue, NumberStyles.Integer,
                    CultureInfo.InvariantCulture, out long stringNumber))
                {
                    return DecodeLegacyNumber(stringNumber);
                }

                // RoundtripKind keeps the Kind the text implies: a trailing Z gives Utc, an offset
                // gives Local, and neither gives Unspecified.
                if (DateTime.TryParse(stringValue, CultureInfo.InvariantCulture,
                    DateTimeStyles.RoundtripKind, out var value))
                {
                    return value;
                }

                throw new JsonException("Cannot deserialize date from string: " + stringValue);
            default:
                throw new JsonException($"Cannot deserialize date from token type {reader.TokenType}");
        }
    }

    /// <summary>
    /// Values below 100,000,000 go to ToDate and larger ones to ToDateTime; for example, 5 takes
    /// ToDate and 1234567890 takes ToDateTime. Negative numbers fall below the threshold. A range
    /// error from either call becomes a JsonException.
    /// </summary>
    private static DateTime DecodeLegacyNumber(long value)
    {
        try
        {
            return value < 100_000_000
                ? value.ToDate()
                : value.ToDateTime();
        }
        catch (ArgumentOutOfRangeException ex)
        {
            throw new JsonException($"Cannot deserialize date from number: {value}", ex);
        }
    }

    /// <summary>
    /// Null, absent and blank strings give null here, unlike ReadDateTime, which gives default. A
    /// string of only non-whitespace control characters still reaches ReadDateTime and comes back
    /// as default, not null.
    /// </summary>
    internal static DateTime? ReadNullableDateTime(ref Utf8JsonReader reader)
    {
        if (reader.TokenType == JsonTokenType.None || reader.TokenType == JsonTokenType.Null)
        {
            return null;
        }

        if (reader.TokenType == JsonTokenType.String &&
            string.IsNullOrWhiteSpace(reader.GetString()))
        {
            return null;
        }

        return ReadDateTime(ref reader);
    }

    internal static void WriteDateTime(Utf8JsonWriter writer, DateTime value) =>
        writer.WriteStringValue(ToIsoString(value));

    internal static void WriteNullableDateTime(Utf8JsonWriter writer, DateTime? value)
    {
        if (value.HasValue) WriteDateTime(writer, value.Value);
        else writer.WriteNullValue();
    }
}

/// <summary>
/// Non-nullable converter registered in CosmosJsonOptions. Null or blank input reads as
/// default(DateTime).
/// </summary>
public class DocumentDateConverter : JsonConverter<DateTime>
{
    public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        return DocumentDateJson.ReadDateTime(ref reader);
    }

    public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
    {
        DocumentDateJson.WriteDateTime(writer, value);
    }
}

/// <summary>
/// Converts field-ticket times in their recorded wall-clock form.
/// </summary>
public static class WallClockDate
{
    /// <summary>
    /// IANA id. FindLegacyZone also tries its Windows equivalent, so hosts that only know Windows
    /// zone ids can still resolve it.
    /// </summary>
    public const string LegacyZoneId = "America/Denver";

    /// <summary>
    /// Resolved once, on first use of the class. If neither id resolves, the exception surfaces as
    /// a type initialization failure.
    /// </summary>
    public static TimeZoneInfo LegacyZone { get; } = FindLegacyZone();

    private static TimeZoneInfo FindLegacyZone()
    {
        if (TimeZoneInfo.TryFindSystemTimeZoneById(LegacyZoneId, out var zone)) return zone;

        if (TimeZoneInfo.TryConvertIanaIdToWindowsId(LegacyZoneId, out var windowsId) &&
            TimeZoneInfo.TryFindSystemTimeZoneById(windowsId, out zone)) return zone;

        throw new TimeZoneNotFoundException($"Cannot resolve the field ticket time zone {LegacyZoneId}.");
    }

    /// <summary>
    /// Parses text as a wall-clock time. A value carrying a UTC or offset
    /// marker is converted into the field ticket time zone.
    /// </summary>
    public static bool TryParse(string? text, out DateTime clock)
    {
        clock = default;
        if (!DateTime.TryParse(text, CultureInfo.InvariantCulture,
            DateTimeStyles.RoundtripKind, out var value)) return false;

        // Text with no zone marker is taken as the wall clock itself and returned unchanged.
        if (value.Kind == DateTimeKind.Unspecified)
        {
            clock = value;
            return true;
        }

        // Parsed again as an offset to keep the exact instant. AssumeUniversal only matters for
        // text without a marker, which never reaches this point.
        if (!DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal, out var offset)) return false;

        // Example: 18:00 with a Z becomes the Denver clock reading, 12:00 in summer or 11:00 in
        // winter, with Unspecified kind.
        clock = Of(TimeZoneInfo.ConvertTime(offset, LegacyZone).DateTime);
        return true;
    }

    /// <summary>
    /// Changes only the Kind, never the clock: a Utc 09:30 stays 09:30.
    /// </summary>
    public static DateTime Of(DateTime value) => value.Kind != DateTimeKind.Unspecified
        ? DateTime.SpecifyKind(value, DateTimeKind.Unspecified)
        : value;

    public static DateTime? Of(DateTime? value) => value.HasValue ? Of(value.Value) : null;

    /// <summary>
    /// Numeric strings skip the wall-clock parse so ReadDateTime decodes them as legacy numbers.
    /// Text that TryParse rejects also falls through to ReadDateTime.
    /// </summary>
    internal static DateTime Read(ref Utf8JsonReader reader)
    {
        if (reader.TokenType == JsonTokenType.String)
        {
            string? text = reader.GetString();
            if (!string.IsNullOrWhiteSpace(text))
            {
                text = DocumentDateJson.StripControlCharacters(text).Trim();
                if (!long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out _) &&
                    TryParse(text, out var clock))
                {
                    return clock;
                }
            }
        }

        return Of(DocumentDateJson.ReadDateTime(ref reader));
    }

    /// <summary>
    /// No Z or offset is written, because the value is made Unspecified first.
    /// </summary>
    internal static void Write(Utf8JsonWriter writer, DateTime value) =>
        writer.WriteStringValue(Of(value).ToString("o", CultureInfo.InvariantCulture));
}

/// <summary>
/// Preserves a field ticket time as its recorded wall-clock time.
/// </summary>
public class WallClockDateConverter : JsonConverter<DateTime>
{
    public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
        WallClockDate.Read(ref reader);

    public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options) =>
        WallClockDate.Write(writer, value);
}

public class NullableWallClockDateConverter : JsonConverter<DateTime?>
{
    /// <summary>
    /// Null, absent and blank strings give null. Everything else takes the same path as
    /// WallClockDateConverter.
    /// </summary>
    public override DateTime? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.None || reader.TokenType == JsonTokenType.Null) return null;
        if (reader.TokenType == JsonTokenType.String && string.IsNullOrWhiteSpace(reader.GetString())) return null;
        return WallClockDate.Read(ref reader);
    }

    public override void Write(Utf8JsonWriter writer, DateTime? value, JsonSerializerOptions options)
    {
        if (value.HasValue) WallClockDate.Write(writer, value.Value);
        else writer.WriteNullValue();
    }
}

/// <summary>
/// Nullable counterpart registered in CosmosJsonOptions alongside DocumentDateConverter.
/// </summary>
public class NullableDocumentDateConverter : JsonConverter<DateTime?>
{
    public override DateTime? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        return DocumentDateJson.ReadNullableDateTime(ref reader);
    }

    public override void Write(Utf8JsonWriter writer, DateTime? value, JsonSerializerOptions options)
    {
        DocumentDateJson.WriteNullableDateTime(writer, value);
    }
}
