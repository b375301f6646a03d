/*
 * Pairs a job number with a date that is serialized through a custom JSON converter.
 */
using System.Text.Json.Serialization;

namespace Cards.Documents;

public class JobDateParameters
{
    public string JobNumber { get; set; }
    [JsonConverter(typeof(JobDateParametersDateConverter))]
    public DateTime Date { get; set; }
}
