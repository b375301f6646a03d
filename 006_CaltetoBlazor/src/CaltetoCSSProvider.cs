/*
 * Renders two stylesheet links, one for this library's CSS and one for MudBlazor's, so placing the
 * component in a page loads both.
 */
using Microsoft.AspNetCore.Components.Rendering;

namespace Calteto.Blazor;

public class CaltetoCSSProvider : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.AddMarkupContent(0, "<link rel=\"stylesheet\" href=\"_content/Calteto.Blazor/calteto.css\">\r\n<link rel=\"stylesheet\" href=\"_content/MudBlazor/MudBlazor.min.css\">");
    }
}
