#pragma warning disable BL0005
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Dorririo.UI.Components.Grid;

/// <summary>
/// Paint gate for a row body: it repaints ONLY when its own item or that item's row version
/// changed, its grid re-rendered, or the grid's edit capability changed — never from a sibling
/// row's edit. The gate is a component that skips its own render.
/// </summary>
public class SylanexRowPaint<T> : ComponentBase where T : class
{
    [CascadingParameter] public SylanexDataGrid<T>? Grid { get; set; }
    [Parameter, EditorRequired] public T Item { get; set; } = null!;
    [Parameter] public RenderFragment ChildContent { get; set; } = null!;

    (int Grid, int Row, bool Editable, T Item) _painted;

    (int Grid, int Row, bool Editable, T Item) Snapshot() =>
        (Grid!.RenderVersion, Grid.RowVersion(Item), Grid.CanEdit, Item);

    protected override void OnInitialized() => _painted = Snapshot();

    protected override bool ShouldRender()
    {
        var now = Snapshot();
        // Item is compared by reference, so a different instance with equal values still repaints
        // the row.
        if (now.Grid == _painted.Grid && now.Row == _painted.Row
            && now.Editable == _painted.Editable && ReferenceEquals(now.Item, _painted.Item))
        {
            return false;
        }
        // The stored snapshot moves only when a repaint happens, so a sibling row's edit, which
        // changes none of these values, never repaints this row.
        _painted = now;
        return true;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}
