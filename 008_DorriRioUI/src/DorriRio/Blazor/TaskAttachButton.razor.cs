using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Tasks;
using Dorririo.UI.Components;

namespace DorriRio.Blazor;

/// <summary>
/// The Attached column's cell control: a button showing the row's attachment
/// count, opening the row's attachment dialog.
/// Hover-only when empty, kept once one exists. Clicks and key presses are
/// stopped, so a press cannot focus the row and switch it to its edit controls.
/// </summary>
public class TaskAttachButton : ComponentBase
{
    private const string FilledIcon =
        "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M2 12.5C2 9.46 4.46 7 7.5 7H18c2.21 0 4 1.79 4 4s-1.79 4-4 4H9.5C8.12 15 7 13.88 7 12.5S8.12 10 9.5 10H17v2H9.41c-.55 0-.55 1 0 1H18c1.1 0 2-.9 2-2s-.9-2-2-2H7.5C5.57 9 4 10.57 4 12.5S5.57 16 7.5 16H17v2H7.5C4.46 18 2 15.54 2 12.5z\"/>";

    private const string EmptyIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16.5 6v11.5c0 2.21-1.79 4-4 4s-4-1.79-4-4V5c0-1.38 1.12-2.5 2.5-2.5s2.5 1.12 2.5 2.5v10.5c0 .55-.45 1-1 1s-1-.45-1-1V6H10v9.5c0 1.38 1.12 2.5 2.5 2.5s2.5-1.12 2.5-2.5V5c0-2.21-1.79-4-4-4S7 2.79 7 5v12.5c0 3.04 2.46 5.5 5.5 5.5s5.5-2.46 5.5-5.5V6h-1.5z\"/>";

    [Parameter, EditorRequired] public required ITaskRow Item { get; set; }

    [Inject] private IDialogService DialogService { get; set; } = default!;

    /// <summary>
    /// A null attachment list counts as zero, so the button renders as empty rather than failing.
    /// </summary>
    private int Count => Item.Attachments?.Count ?? 0;

    private bool HasFiles => Count > 0;

    /// <summary>
    /// Singular only for exactly one; zero reads "0 attachments".
    /// </summary>
    private string Label =>
        Count == 1 ? "1 attachment" : $"{Count} attachments";

    /// <summary>
    /// Keyboard has Enter and Space on every focusable element, so both mean
    /// activate. Nothing else is listened for.
    /// </summary>
    private void OnKey(KeyboardEventArgs e)
    {
        // Space is matched as the literal " " key value; other keys are ignored but still stopped
        // from reaching the row.
        if (e.Key is "Enter" or " ") Open();
    }

    /// <summary>
    /// Hover-only only while empty. Once a file is attached the paperclip stays.
    /// </summary>
    private string AnchorClass =>
        HasFiles
            ? "tasks-pop-anchor"
            : "tasks-pop-anchor tasks-hover-only";

    /// <summary>
    /// Opens the attachment dialog for the row, unless the task is completed.
    /// </summary>
    private async Task Open()
    {
        // Completed tasks show the count but never open the dialog, whether by click or by key.
        if (Item.Completed) return;

        var parameters = new DialogParameters<TaskAttachDialog>
        {
            { dialog => dialog.Item, Item },
        };

        // The heading comes from the task description here, because TaskAttachDialog leaves the
        // title to its caller.
        await DialogService.ShowAsync<TaskAttachDialog>(
            TaskDialogHeading.Title(Item.Description),
            parameters,
            TaskAttachDialog.Options());
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", AnchorClass);
        builder.AddAttribute(2, "role", "button");
        // tabindex 0 makes the div reachable by keyboard, which is why OnKey has to supply button
        // activation.
        builder.AddAttribute(3, "tabindex", "0");
        builder.AddAttribute(4, "title", Label);
        builder.AddAttribute(5, "aria-label", Label);
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Open));
        // Stopping propagation keeps the click from reaching the grid row, which would otherwise
        // enter edit mode.
        builder.AddEventStopPropagationAttribute(7, "onclick", true);
        builder.AddAttribute(8, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKey));
        // Enter and Space are likewise kept from the row's own key handling.
        builder.AddEventStopPropagationAttribute(9, "onkeydown", true);

        builder.OpenComponent<MudIcon>(10);
        builder.AddComponentParameter(11, "Icon", HasFiles ? FilledIcon : EmptyIcon);
        builder.AddComponentParameter(12, "Size", Size.Small);
        builder.CloseComponent();

        // Adds whitespace between icon and count, matching the spacing markup would produce.
        builder.AddMarkupContent(13, "\r\n    ");

        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "tasks-attach-count");
        builder.AddContent(16, Count);
        builder.CloseElement();

        builder.CloseElement();
    }
}
