using System.Threading.Tasks;

namespace Dorririo.ViewModels.Abstractions;

/// <summary>
/// Minimal navigation abstraction for ViewModels.
/// </summary>
public interface INavigationService
{
	void NavigateTo(string route);
	void OpenInNewTab(string route);
	string BaseUri { get; }
	/// <summary>
	/// Default implementation just calls NavigateTo synchronously and returns a completed task, so
	/// implementers need not override it.
	/// </summary>
	Task NavigateToAsync(string route) { NavigateTo(route); return Task.CompletedTask; }
}
