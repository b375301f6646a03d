using Cards.Documents;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.Jobs;
using Calteto.Tools;   // EnumEX

namespace Dorririo.UI.Components.JobComponents;

/// <summary>
/// Job Extras grid: one row per extra with inline scope / price / date /
/// customer order / bid / detailer / status-%complete / % retention editors.
/// This component only binds the view model (<see cref="IJobExtrasScreen"/>),
/// commits cell edits back to it, and owns the few UI-only states (grid
/// selection, dialogs, menu anchors). Because cell edits mutate the row objects
/// directly, persistence runs through <see cref="JobExtrasEdit.CommitExtra"/>.
/// </summary>
public partial class JobExtrasPanel : ViewModelComponentBase<IJobExtrasScreen>
{
    private HashSet<jobExtra> _selected = new();
    private SylanexDataGrid<jobExtra> _grid;

    /// <summary>
    /// A width of 1% together with nowrap shrinks each column to its content. The min-width sets a
    /// floor so narrow columns stay readable.
    /// </summary>
    private const string NumberCol = "width:1%;white-space:nowrap;min-width:4.5rem";
    private const string ScopeCol = "width:1%;white-space:nowrap;min-width:10rem";
    private const string MoneyCol = "width:1%;white-space:nowrap;min-width:6.75rem;text-align:right";
    private const string ShortCol = "width:1%;white-space:nowrap;min-width:5.5rem";
    private const string CheckCol = "width:1%;white-space:nowrap;min-width:4.5rem";
    private const string TextCol = "width:1%;white-space:nowrap;min-width:8rem";
    private const string BidCol = "width:1%;white-space:nowrap;min-width:7rem";
    private const string StatusCol = "width:1%;white-space:nowrap;min-width:7.5rem";

    [Inject] private IDialogService DialogService { get; set; } = null!;
    /// <summary>
    /// _grid is null until the first render. In that case there is nothing to delete.
    /// </summary>
    Task DeleteSelected() => _grid?.DeleteSelectedAsync() ?? Task.CompletedTask;

    Task DeleteRows(IReadOnlyList<jobExtra> rows)
    {
        if (VM == null)
            return Task.CompletedTask;

        foreach (var row in rows)
        {
            // DeleteJobExtra works on the screen's selected extra, so each row must become the
            // selection before it is deleted. After the loop the selection is whatever the screen
            // leaves after the last delete.
            VM.SelectedExtra = row;
            VM.DeleteJobExtra();
        }
        // Drop the grid selection so the Delete button and the bound SelectedItems do not keep
        // removed rows.
        _selected.Clear();

        return Task.CompletedTask;
    }

    /// <summary>
    /// The title names the action the button will take, not the current state.
    /// </summary>
    string HideTitle => (VM?.HideNoCostExtras ?? false) ? "Show no-cost prices" : "Hide no-cost prices";

    protected override void OnViewModelChanged()
    {
        if (VM == null)
            return;

        // Rebind when the extras collection changes.
        ObservePath(() => VM.Extras);
    }

    /// <summary>
    /// Each extra's Prices collection is reported as a child collection to the base class. Any
    /// other source yields null.
    /// </summary>
    protected override System.Collections.IEnumerable ChildCollections(object source)
        => source is jobExtra e ? new object[] { e.Prices } : null;

    // The grid's current item drives the screen's selected extra.
    void OnSelected(jobExtra item)
    {
        // Set the selection only when the item really changed. CurrentItem is bound back from
        // VM.SelectedExtra, so setting the same item again would just echo the change.
        if (VM != null && !ReferenceEquals(VM.SelectedExtra, item))
            VM.SelectedExtra = item;
    }

    async Task OpenEditor(jobExtra extra)
    {
        if (VM == null)
            return;

        VM.SelectedExtra = extra;

        var parameters = new DialogParameters<JobExtraEditDialog>
        {
            { d => d.Extra, extra },
            { d => d.Screen, VM }
        };

        await DialogService.ShowAsync<JobExtraEditDialog>(
            JobExtraEditDialog.HeadingFor(extra), parameters, JobExtraEditDialog.Options());
    }

    /// <summary>
    /// Footer totals are 0 when there is no screen or no extras.
    /// </summary>
    decimal Sum(Func<jobExtra, decimal> pick)
        => VM?.Extras?.Sum(pick) ?? 0m;

    // ---- Cell display / edit helpers ------------------------------------

    static DateTime? DateOrNull(DateTime value)
        => value == default ? null : value;

    /// <summary>
    /// Converts the stored fraction for the 0–100 editor. For example, 0.4 is shown as 40.
    /// </summary>
    static decimal PercentDisplay(jobExtra extra)
        => extra.PercentComplete * 100m;

    static decimal PercentDisplay(decimal fraction)
        => fraction * 100m;

    // The dropdown's value is the link whenever either the display name or
    // the id is set (null when nothing selected).
    static UserLink DetailerOrNull(jobExtra extra)
        => (!string.IsNullOrWhiteSpace(extra.Detailer) || !string.IsNullOrWhiteSpace(extra.DetailerId))
            ? extra.DetailerLink
            : null;

    /// <summary>
    /// Sets a text column (Scope / Customer Order # / Bid #) and commits
    /// the extra when the value actually changed. Clearing commits "".
    /// </summary>
    void SetText(jobExtra extra, string property, string value,
        Func<string> current, Action<string> assign)
    {
        // A null from the editor is stored as "". Clearing a value that is null therefore still
        // commits once, because null and "" are not equal here.
        string text = value ?? string.Empty;
        // The comparison is ordinal, so a change in letter case alone counts as a change and is
        // committed.
        if (string.Equals(current(), text, StringComparison.Ordinal))
            return;

        assign(text);
        if (VM != null)
            JobExtrasEdit.CommitExtra(VM, extra, property);
    }

    /// <summary>
    /// Sets a decimal column (Price / FOB Price) and commits when it changed.
    /// </summary>
    void SetDecimal(jobExtra extra, string property, decimal value,
        Func<decimal> current, Action<decimal> assign)
    {
        if (current() == value)
            return;

        assign(value);
        if (VM != null)
            JobExtrasEdit.CommitExtra(VM, extra, property);
    }

    /// <summary>
    /// Sets the Date column (empty clears to the "no date" sentinel) and
    /// commits.
    /// </summary>
    void SetDate(jobExtra extra, DateTime? value)
    {
        // A cleared date is stored as default(DateTime), the "no date" sentinel. DateOrNull turns
        // it back into null for the editor.
        var date = value ?? default(DateTime);
        if (extra.DateCreated == date)
            return;

        extra.DateCreated = date;
        if (VM != null)
            JobExtrasEdit.CommitExtra(VM, extra, nameof(jobExtra.DateCreated));
    }

    /// <summary>
    /// Sets the Status/% Complete status (empty clears the status) and commits.
    /// </summary>
    void SetStatus(jobExtra extra, JobStatus? value)
    {
        if (extra.Status == value)
            return;

        extra.Status = value;
        if (VM != null)
            JobExtrasEdit.CommitExtra(VM, extra, nameof(jobExtra.Status));
    }

    /// <summary>
    /// Sets the % Complete percent (whole 0–100) as a 0–1 fraction and commits.
    /// No change, no write.
    /// </summary>
    void SetPercent(jobExtra extra, decimal display)
    {
        // Compare as a fraction because the model stores one. For example, an entry of 25 becomes
        // 0.25 and is compared with the stored PercentComplete.
        decimal fraction = JobExtrasFormat.PercentToFraction(display);
        if (extra.PercentComplete == fraction)
            return;

        extra.PercentComplete = fraction;
        if (VM != null)
            JobExtrasEdit.CommitExtra(VM, extra, nameof(jobExtra.PercentComplete));
    }

    /// <summary>
    /// Sets the % Retention percent (whole 0–100) as a 0–1 fraction and
    /// commits.
    /// </summary>
    void SetRetention(jobExtra extra, decimal display)
    {
        // Uses the same percent-to-fraction rule as SetPercent, so an entry of 12.5 becomes a
        // stored 0.125.
        decimal fraction = JobExtrasFormat.PercentToFraction(display);
        if (extra.RetentionPercent == fraction)
            return;

        extra.RetentionPercent = fraction;
        if (VM != null)
            JobExtrasEdit.CommitExtra(VM, extra, nameof(jobExtra.RetentionPercent));
    }

    /// <summary>
    /// Detailer is a <see cref="SylanexAutocompleteCell{T}"/> over user links:
    /// null (cleared) resets to blank, otherwise the link replaces the extra's
    /// copy, then the extra is committed.
    /// </summary>
    void SetDetailer(jobExtra extra, UserLink link)
    {
        if (link == null)
        {
            // Clearing an already blank detailer writes and commits nothing.
            if (string.IsNullOrEmpty(extra.Detailer) && string.IsNullOrEmpty(extra.DetailerId))
                return;

            extra.Detailer = string.Empty;
            extra.DetailerId = string.Empty;
        }
        else
        {
            // A picked link is always assigned and committed, even when it matches the current
            // one.
            extra.DetailerLink = link;
        }

        if (VM != null)
            JobExtrasEdit.CommitExtra(VM, extra, nameof(jobExtra.Detailer));
    }

    /// <summary>
    /// Autocomplete source: the screen's user links, filtered by whichever of
    /// name / email contains the typed text, at most 15.
    /// </summary>
    Task<IEnumerable<UserLink>> SearchDetailers(string text, CancellationToken token)
    {
        var users = VM?.UserLinks ?? Enumerable.Empty<UserLink>();

        // With no search text the unfiltered list is used, so the first 15 users are offered.
        if (!string.IsNullOrWhiteSpace(text))
            users = users.Where(link =>
                (link.DisplayName?.Contains(text, StringComparison.OrdinalIgnoreCase) ?? false)
                || (link.Email?.Contains(text, StringComparison.OrdinalIgnoreCase) ?? false));

        // The list is capped at 15 so a large user list does not flood the dropdown.
        return Task.FromResult(users.Take(15));
    }

    /// <summary>
    /// Enum values are read once and shared by every row's status dropdown.
    /// </summary>
    static readonly JobStatus[] Statuses = Enum.GetValues<JobStatus>();

    Task OpenBid(jobExtra extra)
        => VM?.OpenBid(extra) ?? Task.CompletedTask;
}
