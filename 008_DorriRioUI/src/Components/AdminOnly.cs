/*
 * Renders its child content only when AdminAccess.IsAllowed accepts the injected ActiveData's
 * authenticated user; any other user sees a warning MudAlert with a fixed message instead.
 */
using Cards.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Dorririo.UI.Components;

public class AdminOnly : ComponentBase
{
	[Parameter]
	public RenderFragment ChildContent { get; set; } = default!;

	[Inject]
	private ActiveData Active { get; set; }

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		if (AdminAccess.IsAllowed(Active.AuthenticatedUser))
		{
			builder.AddContent(0, ChildContent);
			return;
		}

		// Sequence numbers start above the allowed branch's 0 so each branch's frames keep their
		// own numbers.
		builder.OpenComponent<MudAlert>(1);
		builder.AddComponentParameter(2, "Severity", Severity.Warning);
		builder.AddComponentParameter(3, "Class", "ma-4");
		builder.AddComponentParameter(4, "Role", "alert");
		builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
			content.AddContent(6, "You need an administrator role to open this page.")));
		builder.CloseComponent();
	}
}
