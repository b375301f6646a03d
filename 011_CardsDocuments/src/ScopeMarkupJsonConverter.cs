using System.Text.Json;
using System.Text.Json.Serialization;
using System;

namespace Cards.Documents;

/// <summary>
/// Applies <see cref="ScopeMarkup.Store"/> to every string value when reading and writing JSON.
/// </summary>
public sealed class ScopeMarkupJsonConverter : JsonConverter<string>
{
  /// <summary>
  /// A JSON null stays null and is never passed to Store; every other string is normalized on the
  /// way in.
  /// </summary>
  public override string? Read( ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options ) =>
    reader.TokenType is JsonTokenType.Null ? null : ScopeMarkup.Store( reader.GetString() );

  /// <summary>
  /// Writing normalizes again, so text set in code without going through Read still lands in stored
  /// form.
  /// </summary>
  public override void Write( Utf8JsonWriter writer, string? value, JsonSerializerOptions options ) =>
    writer.WriteStringValue( ScopeMarkup.Store( value ) );
}
