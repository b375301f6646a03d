/*
 * Forwards file-open results to the UI notifier, and shows nothing when the feedback check says no
 * message is needed.
 */
using Cards.Services.Files;
using Dorririo.ViewModels.Abstractions;

namespace Dorririo.ViewModels.Abstractions;

/// <summary>Maps <see cref="FileOpenResult"/> to <see cref="IUiNotifier"/>.</summary>
public sealed class UiFileOpenNotifier : IFileOpenNotifier
{
	private readonly IUiNotifier _ui;

	public UiFileOpenNotifier(IUiNotifier ui)
	{
		_ui = ui;
	}

	public void Show(FileOpenResult result)
	{
		if (!FileOpenFeedback.NeedsMessage(result)) return;
		// Failed outcomes show as errors; any other outcome that needs a message shows as a
		// warning.
		if (result.Outcome == FileOpenOutcome.Failed) _ui.Error(result.Message);
		else _ui.Warning(result.Message);
	}
}
