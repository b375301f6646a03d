using System.Text.Json.Serialization;

namespace Cards.Documents;

/// <summary>
/// Immutable / value-type version of the <see cref="address"/> class.
/// Designed for caching or snapshot scenarios where the upstream <see cref="address"/>
/// document may be detached, reloaded, or otherwise invalid.
/// </summary>
public record addressRecord(string address1, string address2, string city, string state, string zip) : IAddress
{
    /// <summary>
    /// Empty uses empty strings rather than nulls, so formatting it never meets a null part.
    /// </summary>
    public static readonly addressRecord Empty = new("", "", "", "", "");

    #region Formatting Properties

    /// <summary>
    /// ToString here is single-line, so FormattedAddress on a record is single-line too, unlike on
    /// address.
    /// </summary>
    [JsonIgnore]
    public string FormattedAddress => ToString();

    [JsonIgnore]
    public string SingleLine => this.ToSingleLineString();

    /// <summary>
    /// Returns the address as a single-line string.
    /// </summary>
    public override string ToString() => this.ToSingleLineString();

    #endregion
}
