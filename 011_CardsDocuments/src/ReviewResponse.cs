/*
 * Review outcomes written to JSON as strings. Two members use spaced names, so ApprovedAsNoted
 * appears as "Approved as Noted".
 */
using System.Text.Json.Serialization;

namespace Cards.Documents;

[JsonConverter(typeof(JsonStringEnumConverter<ReviewResponse>))]
public enum ReviewResponse
{
    None,
    Approved,
    [JsonStringEnumMemberName("Approved as Noted")]
    ApprovedAsNoted,
    [JsonStringEnumMemberName("Revise and Resubmit")]
    ReviseAndResubmit,
    Rejected
}
