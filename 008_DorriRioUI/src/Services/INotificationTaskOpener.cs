using System.Threading.Tasks;
using Cards.Documents;

namespace Dorririo.UI.Services;

/// <summary>
/// Opens a task notification with local widgets (<c>SubTaskWidget</c> pattern),
/// not a network <see cref="INotificationOpener"/> — those paths stay for non-task refs.
/// </summary>
public interface INotificationTaskOpener
{
    /// <summary>
    /// Opens the task in local widgets rather than through the network opener.
    /// </summary>
    Task OpenAsync(TaskItem task);
}
