using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Dorririo.UI.Components.Attachments;
using Dorririo.UI.Tasks;

namespace DorriRio.Blazor;

/// <summary>
/// Shared dialog for one task's attachment sidecars. Delegates the dialog
/// chrome, list, and Open/Add/Remove controls to the shared
/// <see cref="AttachmentDialog"/> using the task adapter. The task's own
/// description heading is supplied by the caller (button/column cell).
/// </summary>
public class TaskAttachDialog : ComponentBase
{
    private ITaskRow? _item;
    private TaskAttachmentDialogSource? _source;

    [Parameter, EditorRequired] public ITaskRow Item { get; set; } = null!;

    [Parameter] public bool ReadOnly { get; set; }

    protected override void OnParametersSet()
    {
        // Rebuilding the source only when a different row instance arrives keeps the same adapter,
        // and whatever state it holds, across re-renders with the same row.
        if (ReferenceEquals(_item, Item))
        {
            return;
        }

        _item = Item;
        // The adapter is created here, so _source stays null until parameters are first set.
        _source = new TaskAttachmentDialogSource(Item);
    }

    public static MudBlazor.DialogOptions Options() => AttachmentDialog.Options();

    /// <summary>
    /// A file's label: its description, falling back to its kind, then to
    /// "Attachment".
    /// </summary>
    public static string Label(Attachment attachment) =>
        AttachmentDialog.Label(attachment);

    /// <inheritdoc cref="Label(Attachment)"/>
    public static string Label(ITaskFile file)
    {
        // Whitespace-only descriptions and kinds count as absent, so a label is never blank.
        if (!string.IsNullOrWhiteSpace(file.Description))
        {
            return file.Description!;
        }

        if (!string.IsNullOrWhiteSpace(file.Kind))
        {
            return file.Kind!;
        }

        return "Attachment";
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AttachmentDialog>(0);
        // The cast gives the parameter the interface type AttachmentDialog declares rather than
        // the concrete adapter type.
        builder.AddComponentParameter(1, "Item", _source);
        builder.AddComponentParameter(2, "ReadOnly", ReadOnly);
        builder.CloseComponent();
    }
}
