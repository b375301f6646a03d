/*
 * Renders a small clickable span that holds an inline SVG icon, styled by the tcellrowhover and
 * tcellbutton classes, and receives the current row as a cascading IViewRow.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Calteto.Blazor;

public class TCellEditButton : TCellEditorBase
{
    /// <summary>
    /// Supplied by an enclosing component that cascades an IViewRow. It stays null when no such
    /// component exists.
    /// </summary>
    [CascadingParameter]
    public IViewRow Row { get; set; }
    private void clicked(MouseEventArgs e)
    {
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, clicked));
        __builder.AddAttribute(2, "class", "tcellrowhover tcellbutton");
        __builder.OpenElement(3, "svg");
        __builder.AddAttribute(4, "class", "tsvgbutton");
        __builder.AddMarkupContent(5, "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>");
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
