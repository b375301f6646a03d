/*
 * Reads and writes DateTime values in JSON request bodies. Both converters hand off to
 * RequestBodyDates, which first checks for a blank token, then tries the reader's ISO 8601 parser,
 * then a fixed list of exact formats. The three read paths differ only on blank input: a required
 * DateTime throws, a nullable one becomes null, and a job date becomes default(DateTime). Each
 * non-null value is written in the round-trip "o" format.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Cards.Documents;

/// <summary>
/// DateTime and nullable DateTime in ISO and common US forms (11/04/2025, 11/4/25, etc.).
/// </summary>
public sealed class RequestBodyDateTimeConverter : JsonConverterFactory
{
    /// <summary>
    /// CreateConverter depends on this check, because it hands the nullable converter to any type
    /// other than DateTime.
    /// </summary>
    public override bool CanConvert(Type typeToConvert) =>
        typeToConvert == typeof(DateTime) || typeToConvert == typeof(DateTime?);

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    {
        if (typeToConvert == typeof(DateTime)) return new DateTimeConverter();
        return new NullableDateTimeConverter();
    }

    sealed class DateTimeConverter : JsonConverter<DateTime>
    {
        /// <summary>
        /// Blank strings, JSON null and a reader with no token all throw here and never yield a
        /// default date.
        /// </summary>
        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            => RequestBodyDates.ReadRequired(ref reader);

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
            => RequestBodyDates.Write(writer, value);
    }

    sealed class NullableDateTimeConverter : JsonConverter<DateTime?>
    {
        public override DateTime? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            => RequestBodyDates.ReadNullable(ref reader);

        public override void Write(Utf8JsonWriter writer, DateTime? value, JsonSerializerOptions options)
        {
            if (value is not { } date)
            {
                writer.WriteNullValue();
                return;
            }
            RequestBodyDates.Write(writer, date);
        }
    }
}

/// <summary>
/// DateTime in the same date forms; blank or null reads as the default date,
/// and the default date writes as null.
/// </summary>
public sealed class JobDateParametersDateConverter : JsonConverter<DateTime>
{
    /// <summary>
    /// HandleNull makes the serializer pass JSON null tokens into Read, so null maps to
    /// default(DateTime).
    /// </summary>
    public override bool HandleNull => true;

    public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => RequestBodyDates.ReadJobDate(ref reader);

    public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
    {
        // default(DateTime) counts as no date, so a value that was read from null or blank text
        // writes back as null.
        if (value == default)
        {
            writer.WriteNullValue();
            return;
        }
        RequestBodyDates.Write(writer, value);
    }
}

internal static class RequestBodyDates
{
    /// <summary>
    /// Each string must match one pattern exactly under the invariant culture, where "tt" takes AM
    /// or PM.
    /// </summary>
    static readonly string[] NonIsoFormats =
    [
        "MM/dd/yyyy", "M/d/yyyy", "MM/dd/yy", "M/d/yy",
        "MM/dd/yyyy H:mm:ss", "M/d/yyyy H:mm:ss",
        "MM/dd/yyyy h:mm:ss tt", "M/d/yyyy h:mm:ss tt",
        "MM/dd/yyyy hh:mm:ss tt",
        "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd H:mm:ss",
    ];

    public static DateTime ReadRequired(ref Utf8JsonReader reader)
    {
        if (IsBlank(ref reader))
            throw new JsonException("A date value is required.");
        return Parse(ref reader);
    }

    public static DateTime? ReadNullable(ref Utf8JsonReader reader)
    {
        if (IsBlank(ref reader))
            return null;
        return Parse(ref reader);
    }

    public static DateTime ReadJobDate(ref Utf8JsonReader reader)
    {
        if (IsBlank(ref reader))
            return default;
        return Parse(ref reader);
    }

    public static void Write(Utf8JsonWriter writer, DateTime value)
        => writer.WriteStringValue(value.ToString("o", CultureInfo.InvariantCulture));

    static DateTime Parse(ref Utf8JsonReader reader)
    {
        // Numbers, booleans, objects and arrays are rejected, so only string tokens reach the
        // parsers.
        if (reader.TokenType != JsonTokenType.String)
            throw new JsonException($"Cannot deserialize date from token type {reader.TokenType}.");
        if (reader.TryGetDateTime(out var exact))
            return exact;

        // Control characters are removed before the exact match, but spaces are kept, and
        // DateTimeStyles.None allows no leading or trailing whitespace, so text padded with spaces
        // still fails.
        var s = StripControls(reader.GetString() ?? "");
        // None of the patterns has an offset, so a match comes back with Kind Unspecified.
        if (DateTime.TryParseExact(s, NonIsoFormats, CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var parsed))
            return parsed;

        throw new JsonException("Cannot deserialize date from string: " + s);
    }

    static bool IsBlank(ref Utf8JsonReader reader)
    {
        // None is the token type before anything has been read, and it counts as blank like JSON
        // null.
        if (reader.TokenType is JsonTokenType.None or JsonTokenType.Null)
            return true;
        return reader.TokenType == JsonTokenType.String
               && string.IsNullOrWhiteSpace(reader.GetString());
    }

    /// <summary>Keep only printable chars.</summary>
    static string StripControls(string text)
    {
        // The first pass skips allocation when no character is below a space.
        var dirty = false;
        foreach (var ch in text)
            if (ch < ' ') { dirty = true; break; }
        if (!dirty) return text;

        var sb = new StringBuilder(text.Length);
        // Drops tab, line feed, carriage return and every other character below U+0020, while DEL
        // and everything above it stay.
        foreach (var ch in text)
            if (ch >= ' ') sb.Append(ch);
        return sb.ToString();
    }
}
