/*
 * Empty div whose inline style gives fixed margins and size in pixels. The style is built with
 * MudBlazor's StyleBuilder. It holds either one uniform margin, when Margin is set, or the four
 * separate side margins. Height and width are added in both cases.
 */
using Microsoft.AspNetCore.Components.Rendering;

using MudBlazor.Utilities;

namespace Calteto.Blazor;

public class TSpacer : ComponentBase
{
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

            // The two conditions are opposites, so exactly one margin block is added. For example,
            // Margin 8 gives margin:8px whatever TopMargin holds.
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
        // Height and width are always written, so the defaults give height:0px and width:0px and
        // an unsized spacer takes no room.
        get => new StyleBuilder("height", $"{Height}px")
            .AddStyle("width", $"{Width}px");
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "style", (object)Style);
        __builder.CloseElement();
    }
}
