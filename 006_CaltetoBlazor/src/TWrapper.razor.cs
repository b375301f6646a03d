/*
 * Div that wraps its child content and applies margins and size through an inline style, built the
 * same way as in TSpacer. A set Margin gives one uniform margin, otherwise the four side margins
 * apply, and height and width are always added.
 */
using Microsoft.AspNetCore.Components.Rendering;

using MudBlazor.Utilities;

namespace Calteto.Blazor;

public class TWrapper : ComponentBase
{
    [Parameter]
    public RenderFragment ChildContent { get; set; }

    [Parameter]
    public Double? Margin { get; set; }

    [Parameter]
    public Double TopMargin { get; set; } = 0;

    [Parameter]
    public Double BottomMargin { get; set; } = 0;

    [Parameter]
    public Double LeftMargin { get; set; } = 0;

    [Parameter]
    public Double RightMargin { get; set; } = 0;

    [Parameter]
    public Double Height { get; set; } = 0;

    [Parameter]
    public Double Width { get; set; } = 0;

    private String Style
    {
        get
        {
            var styleBuilder = new StyleBuilder();

            // Only one margin block is added. Margin 0 still counts as set and yields margin:0px,
            // which overrides any side margins given.
            styleBuilder.AddStyle(SameStyle, Margin.HasValue);
            styleBuilder.AddStyle(DiffStyle, !Margin.HasValue);
            styleBuilder.AddStyle(SizeStyle);

            return styleBuilder.Build();
        }
    }

    private StyleBuilder SameStyle
    {
        get
        {
            return new StyleBuilder("margin", $"{Margin}px");
        }
    }

    private StyleBuilder DiffStyle
    {
        get => new StyleBuilder("margin-top", $"{TopMargin}px")
            .AddStyle("margin-bottom", $"{BottomMargin}px")
            .AddStyle("margin-left", $"{LeftMargin}px")
            .AddStyle("margin-right", $"{RightMargin}px");
    }

    private StyleBuilder SizeStyle
    {
        // Both dimensions are always emitted, so the default 0 gives height:0px and width:0px.
        // Unless other CSS overrides them, the child content may overflow the div.
        get => new StyleBuilder("height", $"{Height}px")
            .AddStyle("width", $"{Width}px");
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "style", (object)Style);
        __builder.AddContent(2, ChildContent);
        __builder.CloseElement();
    }
}
