using MudBlazor;

namespace Dorririo.UI.Components;

/// <summary>
/// MudBlazor options for the Task dialog: backdrop click closes, escape closes,
/// explicit close button, full width, MaxWidth ExtraLarge.
/// </summary>
public static class TaskEditorDialog
{
	/// <summary>
	/// A new options object is built per call, so one dialog's changes cannot leak into the next.
	/// </summary>
	public static DialogOptions Options() => new()
	{
		BackdropClick = true,
		CloseOnEscapeKey = true,
		CloseButton = true,
		FullWidth = true,
		MaxWidth = MaxWidth.ExtraLarge
	};
}
