/*
 * Submittal kinds serialized as strings, with ShopDrawings and DesignDrawings written as "Shop
 * Drawings" and "Design Drawings".
 */
using System.Text.Json.Serialization;

namespace Cards.Documents;

[JsonConverter(typeof(JsonStringEnumConverter<SubmittalType>))]
public enum SubmittalType
{
    General,
    RFI,
    [JsonStringEnumMemberName("Shop Drawings")]
    ShopDrawings,
    [JsonStringEnumMemberName("Design Drawings")]
    DesignDrawings,
    Samples,
    Schedule
}
