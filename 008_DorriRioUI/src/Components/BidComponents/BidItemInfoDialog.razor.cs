/*
 * Shows a MudBlazor dialog with a bid item's Id, ParentId and BidId as label/text rows. Callers
 * use the static ShowAsync, which copies those three values from the item into the dialog
 * parameters, applies the shared Options and attaches an optional copy callback. The dialog closes
 * itself through the cascaded instance.
 */
using System.Collections.Generic;
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Calteto.Repository;

namespace Dorririo.UI.Components.BidComponents;

public partial class BidItemInfoDialog
{
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = default!;

    [Parameter]
    public string Id { get; set; } = default!;

    [Parameter]
    public string ParentId { get; set; } = default!;

    [Parameter]
    public string BidId { get; set; } = default!;

    [Parameter]
    public EventCallback<string> CopyText { get; set; }

    /// <summary>
    /// This is built anew on each read, so the rows always show the current parameter values.
    /// </summary>
    private IEnumerable<(string Label, string Text)> Rows => new[]
    {
        ("Id", Id),
        ("ParentId", ParentId),
        ("BidId", BidId),
    };

    private void Close() => MudDialog.Close();

    public static DialogOptions Options() => new()
    {
        CloseOnEscapeKey = true,
        CloseButton = true,
        MaxWidth = MaxWidth.Large,
        FullWidth = true,
    };

    public static Task<IDialogReference> ShowAsync(IDialogService dialogs, IBidItem item, System.Func<string, Task>? copy)
    {
        DialogParameters<BidItemInfoDialog> p = new()
        {
            { d => d.Id, item.Id },
            { d => d.ParentId, item.parentId },
            { d => d.BidId, item.bidId },
        };
        // Without a copy delegate, CopyText keeps its default value. A plain object as the
        // receiver means that invoking the callback does not re-render any component.
        if (copy is not null)
            p.Add(d => d.CopyText, EventCallback.Factory.Create<string>(new object(), copy));
        return dialogs.ShowAsync<BidItemInfoDialog>("Item Info", p, Options());
    }
}
