#pragma warning disable BL0005
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Dorririo.UI.Components.Grid;

/// <summary>
/// The one cell chrome: a div host in display mode or edit mode. While editing, the display
/// content stays as a hidden, inert width holder beside the editor. Requires the SylanexDataGrid cascade.
/// </summary>
public class SylanexGridCell<T> : ComponentBase where T : class
{
    [CascadingParameter] public SylanexDataGrid<T>? Grid { get; set; }
    [Parameter, EditorRequired] public T Item { get; set; } = null!;
    [Parameter, EditorRequired] public string Field { get; set; } = "";
    [Parameter] public SylanexCellVerticalAlign? VerticalAlign { get; set; }

    /// <summary>Adds the fill class to the cell host. Default true.</summary>
    [Parameter] public bool FillCell { get; set; } = true;
    /// <summary>Per-cell permission veto; editing also needs the grid's CanEdit.</summary>
    [Parameter] public bool CanEdit { get; set; } = true;
    [Parameter] public RenderFragment ChildContent { get; set; } = null!;
    [Parameter] public RenderFragment? Editor { get; set; }

    /// <summary>
    /// Both the grid-wide and the per-cell flag must be true; a null Grid cascade throws here, so
    /// the cell must sit inside a SylanexDataGrid.
    /// </summary>
    bool Editable => Grid!.CanEdit && CanEdit;

    /// <summary>
    /// Clicks and keys on a non-editable cell complete immediately without asking the grid to begin
    /// an edit.
    /// </summary>
    Task StartEdit() => Editable ? Grid!.BeginEditAsync(Item, Field) : Task.CompletedTask;

    /// <summary>
    /// Only Enter and Space open the editor; every other key is ignored.
    /// </summary>
    Task OnKey(KeyboardEventArgs e) => e.Key is "Enter" or " " ? StartEdit() : Task.CompletedTask;

    // Everything the cell renders from; the cell repaints only when one of these changed.
    readonly record struct Paint(
        int Grid, int Row, bool Editing, bool CanEdit, bool CellCanEdit,
        T Item, string Field, SylanexCellVerticalAlign? Align, bool Fill);

    Paint _painted;

    /// <summary>
    /// The snapshot is taken fresh on every render check, so a change in any grid-side value
    /// (render version, row version, editing state) is noticed even when no parameter of this cell
    /// changed.
    /// </summary>
    Paint Snapshot() => new(
        Grid!.RenderVersion, Grid.RowVersion(Item), Grid.IsEditing(Item, Field),
        Grid.CanEdit, CanEdit, Item, Field, VerticalAlign, FillCell);

    /// <summary>
    /// Seeding the snapshot here means the first ShouldRender after initialization compares against
    /// the initial state rather than a default struct.
    /// </summary>
    protected override void OnInitialized() => _painted = Snapshot();

    protected override bool ShouldRender()
    {
        var now = Snapshot();
        // Record equality on Item uses T's Equals, which a type may override; the extra reference
        // check makes a new instance with equal values still repaint.
        if (now.Equals(_painted) && ReferenceEquals(now.Item, _painted.Item))
        {
            return false;
        }
        // The snapshot is stored only when a repaint happens, so the next comparison is always
        // against what was last drawn.
        _painted = now;
        return true;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var fillClass = FillCell ? "sylanex-grid-cell-fill" : null;
        // For example a value of Top yields the class "sylanex-align-top"; a null align leaves a
        // trailing space but no class.
        var alignClass = VerticalAlign is { } align ? "sylanex-align-" + align.ToString().ToLowerInvariant() : null;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sylanex-grid-cell-host " + fillClass + " " + alignClass);
        // Both branches use distinct sequence numbers (2–9 versus 10–17) so the diff treats editor
        // and display content as different subtrees.
        if (Grid!.IsEditing(Item, Field))
        {
            builder.OpenComponent<CascadingValue<SylanexEditSession>>(2);
            // The grid's current edit session is cascaded only to this cell's editor, so editors
            // read it without a parameter.
            builder.AddComponentParameter(3, "Value", Grid.EditSession);
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(0, "div");
                content.AddAttribute(1, "class", "sylanex-grid-cell-editor");
                content.AddContent(2, Editor);
                content.CloseElement();
            }));
            builder.CloseComponent();

            // The display content stays rendered but hidden and inert, so the cell keeps its
            // display width while the editor is shown.
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "sylanex-grid-cell sylanex-grid-cell-width-holder");
            builder.AddAttribute(7, "aria-hidden", "true");
            builder.AddAttribute(8, "inert");
            builder.AddContent(9, ChildContent);
            builder.CloseElement();
        }
        else
        {
            var editable = Editable;
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "sylanex-grid-cell");
            // A null attribute value makes Blazor omit the attribute, so non-editable cells carry
            // no editable marker, role or tabindex.
            builder.AddAttribute(12, "data-sc-editable", editable ? "true" : null);
            builder.AddAttribute(13, "role", editable ? "button" : null);
            builder.AddAttribute(14, "tabindex", editable ? 0 : (object?)null);
            // Handlers are attached even when not editable; StartEdit itself checks Editable, so
            // the click does nothing then.
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartEdit));
            builder.AddAttribute(16, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKey));
            builder.AddContent(17, ChildContent);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
