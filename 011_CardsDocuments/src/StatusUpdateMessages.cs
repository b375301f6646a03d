/*
 * Message payloads: a status text with an error flag and a display duration defaulting to five
 * seconds, and an update version.
 */
using JetBrains.Annotations;

namespace Cards.Documents;

[UsedImplicitly]
public class StatusUpdateMessage
{
    public string? Description { get; set; }
    public bool Error { get; set; }
    public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(5);
}

[UsedImplicitly]
public class UpdateReadyMessage
{
    public string? Version { get; set; }
}
