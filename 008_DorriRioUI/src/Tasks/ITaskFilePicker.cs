using System.Threading.Tasks;

namespace Dorririo.UI.Tasks;

/// <summary>
/// Host-specific "add a file" UI: picker for browse, clipboard read for paste.
/// </summary>
public interface ITaskFilePicker
{
    /// <summary>
    /// Both pick methods are host-specific: browse opens a picker, paste reads the clipboard.
    /// </summary>
    Task<TaskFilePick> PickAsync();
    Task<TaskFilePick> PasteAsync();
}
