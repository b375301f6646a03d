using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cards.Documents;
using Dorririo.UI.ViewModels;
using Calteto.Repository;

namespace Dorririo.UI.Jobs;

/// <summary>
/// Presentation seam for the Submittals tab. Implemented by the VM.
/// </summary>
public interface IJobSubmittalsScreen
{
    /// <summary>
    /// Live submittals <i>collection</i> — the grid binds this directly; the VM
    /// never reassigns it (replacement would orphan the grid proxy).
    /// </summary>
    DocumentSet<jobSubmittal> Submittals { get; }

    /// <summary>
    /// Gates the new-submittal command.
    /// </summary>
    bool CanCreate { get; }

    bool CanEditSubmittals { get; }

    JobPageTabState TabState { get; }

    /// <summary>
    /// Submittal id waiting to be selected or opened once the list has loaded.
    /// </summary>
    string PendingSubmittalId { get; set; }

    /// <summary>
    /// Raised when screen state changes so the tab can re-render.
    /// </summary>
    event Action OnChange;

    /// <summary>
    /// Pass null for a new submittal, or an existing one to edit it.
    /// </summary>
    JobSubmittalDialogViewModel CreateSubmittalDialog(jobSubmittal existing);

    Task ReloadSubmittalsAsync();

    /// <summary>
    /// Deletes the given submittals. Selection is owned by the screen's row VM.
    /// </summary>
    void DeleteSubmittals(IEnumerable<jobSubmittal> items);
}
