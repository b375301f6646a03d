/*
 * Host dialog contract: a boolean confirmation and a typed, optionally parameterized dialog.
 */
using System.Threading.Tasks;

namespace Dorririo.ViewModels.Abstractions;

public interface IHostDialogService
{
	Task<bool> ConfirmAsync(string title, string message);
	Task<T> ShowAsync<T>(object parameters = null) where T : class;
}
