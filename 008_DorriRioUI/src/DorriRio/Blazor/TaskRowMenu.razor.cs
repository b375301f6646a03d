using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Dorririo.UI.Components;
using Dorririo.UI.Tasks;

namespace DorriRio.Blazor;

/// <summary>
/// The ⋮ control on a task row. Clicking it (or pressing Enter or Space) opens a small
/// popup with the task's date created and created-by (see <see cref="TaskCreatedInfo"/>).
/// </summary>
public partial class TaskRowMenu : ComponentBase
{
    private const string MoreIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 8c1.1 0 2-.9 2-2s-.9-2-2-2-2 .9-2 2 .9 2 2 2zm0 2c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0 6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z\"/>";

    [Parameter, EditorRequired] public required ITaskRow Item { get; set; }

    private bool _open;

    /// <summary>
    /// Enter and Space open the popup like a click, matching the role="button" anchor; other keys
    /// do nothing.
    /// </summary>
    private void OnKey(KeyboardEventArgs e)
    {
        if (e.Key is "Enter" or " ") OpenPopup();
    }

    /// <summary>
    /// The overlay closes the popup through Close, so _open is the only open state to keep in sync.
    /// </summary>
    private void OpenPopup() => _open = true;
    private void Close() => _open = false;
}
