using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Cards.Documents;

/// <summary>
/// Slim JsonConverter that treats a field as a Unix epoch (seconds since
/// 1970-01-01 UTC) when serializing / deserializing.
/// </summary>
public class UnixDateTimeConverter : JsonConverter<DateTime>
{
	public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
	{
		switch (reader.TokenType)
		{
			case JsonTokenType.Number:
				// Numeric input gives a UTC DateTime.
				return DateTimeOffset.FromUnixTimeSeconds(reader.GetInt64()).UtcDateTime;
			case JsonTokenType.String:
				// Accept either a numeric string ("1716315727") or an
				// ISO date.
				var s = reader.GetString();
				// A blank string gives default(DateTime) rather than an error.
				if (string.IsNullOrWhiteSpace(s))
					return default;
				if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var epoch))
					return DateTimeOffset.FromUnixTimeSeconds(epoch).UtcDateTime;
				// RoundtripKind keeps the Kind written in the string. For example, a trailing Z
				// gives Utc.
				if (DateTime.TryParse(s, CultureInfo.InvariantCulture,
					    DateTimeStyles.RoundtripKind, out var dt))
					return dt;
				throw new JsonException($"Expected Unix timestamp or date string, got: {s}");
		}
		throw new JsonException($"Expected number or string for Unix timestamp, got {reader.TokenType}");
	}

	public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
	{
		// An Unspecified value is treated as local time by ToUniversalTime, so its epoch depends on
		// the machine's time zone.
		var epoch = new DateTimeOffset(value.ToUniversalTime()).ToUnixTimeSeconds();
		writer.WriteNumberValue(epoch);
	}
}
