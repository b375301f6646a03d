using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Cards.Documents;
using Dorririo.UI.Components;

namespace Dorririo.UI.Clock;

/// <summary>
/// Presentation seam for the standalone Time Punch screen.
/// </summary>
public interface IClockPunchScreen : INotifyPropertyChanged
{
    /// <summary>
    /// Anchors the week shown; PreviousWeek and NextWeek move it, and null means no week is chosen
    /// yet.
    /// </summary>
    DateTime? WeekEnding { get; set; }

    void PreviousWeek();

    void NextWeek();

    IReadOnlyList<ClockPunchDepartmentItem> Departments { get; }

    string SelectedEmployeeId { get; }

    void SelectEmployee(string id);

    IReadOnlyList<ClockOperation> Operations { get; }

    ClockOperation Current { get; set; }

    bool CanEdit { get; }

    bool IsBusy { get; }

    void AddPunch();

    /// <summary>
    /// Takes a list so several selected punches can be voided in one action.
    /// </summary>
    void VoidPunches(IReadOnlyList<ClockOperation> operations);

    Task SaveAsync();

    void Reload();

    void MarkEdited(ClockOperation operation);

    /// <summary>Commits the focused grid edit, if any, before the screen acts.</summary>
    Func<Task> CommitFocusedEdit { get; set; }

    /// <summary>
    /// Codes offered depend on the given operation, so each row can list different job codes.
    /// </summary>
    IReadOnlyList<jobcode> CodesFor(ClockOperation operation);
}
