/*
 * Submittal states written to JSON as strings. Four members carry spaced names, so WaitingApproval
 * is written as "Waiting Approval" and read back from that same text.
 */
using System.Text.Json.Serialization;

namespace Cards.Documents;

[JsonConverter(typeof(JsonStringEnumConverter<SubmittalStatus>))]
public enum SubmittalStatus
{
    Created,
    Working,
    Sent,
    [JsonStringEnumMemberName("Waiting Approval")]
    WaitingApproval,
    Received,
    [JsonStringEnumMemberName("Revise and Resubmit")]
    ReviseAndResubmit,
    [JsonStringEnumMemberName("Not Sent")]
    NotSent,
    [JsonStringEnumMemberName("On Hold")]
    OnHold,
    Void
}
