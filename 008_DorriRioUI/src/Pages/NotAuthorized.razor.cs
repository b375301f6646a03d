/*
 * Renders one static heading at /notauthorized and, unlike the other pages, has no [Authorize]
 * attribute, so it is reachable without signing in.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
namespace Dorririo.UI.Pages;

[Route("/notauthorized")]
public class NotAuthorized : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h3>Not Authorized. Please Login</h3>");
    }
}
