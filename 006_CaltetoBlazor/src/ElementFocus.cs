using Microsoft.JSInterop;

namespace Calteto.Blazor;

public static class ElementFocus
{
	/// <summary>
	/// Runs a focus call and ignores the JS and invalid-operation errors raised when the element is
	/// gone or not yet rendered. Any other exception still propagates.
	/// </summary>
	public static async Task TryAsync(Func<Task> focus)
	{
		try
		{
			await focus();
		}
		catch(Exception ex) when (ex is JSException or InvalidOperationException)
		{
			// Ignore. Either the browser is not ready or the element has been removed from the DOM
		}
	}
}
