/*
 * A light job reference; NumberName joins number and name, giving 12 - Depot.
 */
using System.Text.Json.Serialization;

namespace Cards.Documents;

public class miniJob
{
  [JsonPropertyName("id")]
  public string Id { get; set; }

  public string number { get; set; }

  public string name { get; set; }

  public string NumberName => number + " - " + name;
}
