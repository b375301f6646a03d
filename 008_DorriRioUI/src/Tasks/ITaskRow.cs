using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cards.Documents;
using Microsoft.AspNetCore.Components.Forms;

namespace Dorririo.UI.Tasks;

/// <summary>
/// One row in the task grid. Extends the cross-document
/// <see cref="ITaskItemVM"/> with the seams task-page needs:
/// steps, attachments, hold propagation, and Glue parity.
/// </summary>
public interface ITaskRow : ITaskItemVM
{
    /// <summary>
    /// Planner column order puts Importance and priority ahead of subject.
    /// </summary>
    double Importance { get; set; }
    bool Private { get; set; }

    /// <summary>
    /// Step edits alone are why rows get held, so a grid save of another row leaves them as they
    /// are.
    /// </summary>
    ObservableDocumentCollection<TaskStep> Steps { get; }
    void AddStep(TaskStep step);

    bool HasFiles { get; }
    IEnumerable<ITaskFile> Files { get; }

    /// <summary>
    /// Opens the host current-file picker and embeds the chosen file in the
    /// backing TaskItem. Document-model edits only — caller persists. Services
    /// come from <see cref="ITaskItemVMHost"/>.
    /// </summary>
    void NewAttachment();

    /// <summary>
    /// Embeds the file/image found on the OS clipboard in the backing TaskItem.
    /// Document-model edits only — caller persists.
    /// </summary>
    void AddAttachmentFromClipboard();

    /// <summary>
    /// Edits the backing TaskItem only; the caller persists.
    /// </summary>
    void RemoveAttachment(ITaskFile file);

    /// <summary>
    /// Attachments load on demand, so Files may be empty until this completes.
    /// </summary>
    Task LoadAttachmentsAsync();
}
