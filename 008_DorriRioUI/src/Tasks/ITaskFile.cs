using System.Threading.Tasks;
using Cards.Documents;

namespace Dorririo.UI.Tasks;

/// <summary>
/// UI projection of a <see cref="TaskItemAttachment"/> — hosts supply the concrete type.
/// </summary>
public interface ITaskFile
{
    /// <summary>
    /// Embedded attachment this row projects; Description and Kind are shown from it.
    /// </summary>
    Attachment Source { get; }
    string Description { get; }
    string Kind { get; }

    /// <summary>Open the embedded file via the shell viewer router.</summary>
    Task ShowInNewWindow();
}
