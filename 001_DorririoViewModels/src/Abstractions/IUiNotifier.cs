namespace Dorririo.ViewModels.Abstractions;

/// <summary>
/// Small UI notification seam for ViewModels and application code. Display
/// concerns (toast lifetime or duration) are the implementation's responsibility.
/// </summary>
public interface IUiNotifier
{
	/// <summary>
	/// Toast lifetime and duration belong to the implementation, so callers pass only the message
	/// text.
	/// </summary>
	void Success(string message);
	void Error(string message);
	void Info(string message);
	void Warning(string message);
}
