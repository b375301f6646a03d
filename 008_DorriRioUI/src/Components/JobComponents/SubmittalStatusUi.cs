using System.Reflection;
using System.Text.Json.Serialization;
using Cards.Documents;
using MudBlazor;

namespace Dorririo.UI.Components.JobComponents;

/// <summary>How the submittal screens show a status (its icon) and a type (its name).</summary>
public static class SubmittalStatusUi
{
    public static string Icon(SubmittalStatus status) => status switch
    {
        SubmittalStatus.Created => Icons.Material.Filled.NoteAdd,
        SubmittalStatus.Working => Icons.Material.Filled.Edit,
        SubmittalStatus.Sent => Icons.Material.Filled.Send,
        SubmittalStatus.WaitingApproval => Icons.Material.Filled.HourglassTop,
        SubmittalStatus.Received => Icons.Material.Filled.Inbox,
        SubmittalStatus.ReviseAndResubmit => Icons.Material.Filled.Replay,
        SubmittalStatus.NotSent => Icons.Material.Filled.CancelScheduleSend,
        SubmittalStatus.OnHold => Icons.Material.Filled.PauseCircle,
        SubmittalStatus.Void => Icons.Material.Filled.Block,
        _ => Icons.Material.Filled.HelpOutline,
    };

    /// <summary>The name the API writes for the type (its JsonStringEnumMemberName), else the enum name.</summary>
    public static string TypeName(SubmittalType type) =>
        typeof(SubmittalType).GetField(type.ToString())?.GetCustomAttribute<JsonStringEnumMemberNameAttribute>()?.Name
        ?? type.ToString();
}
