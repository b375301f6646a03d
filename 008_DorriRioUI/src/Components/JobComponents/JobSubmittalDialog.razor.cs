using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.ViewModels;
using Calteto.Repository;

namespace Dorririo.UI.Components.JobComponents;

/// <summary>
/// The submittal record, as itself: its fields, history, notes and tasks.
///
/// Everything is edited on a copy held by the view model, so Cancel costs
/// nothing. A blank ball in court field means "the next person to act follows
/// the status".
/// </summary>
public partial class JobSubmittalDialog : ComponentBase, IDisposable
{
    [CascadingParameter] IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] IDialogService DialogService { get; set; } = default!;
    [Parameter, EditorRequired] public JobSubmittalDialogViewModel Model { get; set; } = default!;

    private IRepository Repository => Model.Repository;

    /// <summary>
    /// The document link as an anchor target, or null when it is not an
    /// address: the Open link only appears for one that is.
    /// </summary>
    private string? OpenableLink
    {
        get
        {
            var text = Model.DocumentLink?.Trim();
            // Only http and https addresses count; anything else, including relative or blank
            // text, hides the Open link.
            return Uri.TryCreate(text, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp)
                 ? uri.ToString() : null;
        }
    }

    public static DialogOptions Options() => new()
    {
        CloseOnEscapeKey = false, BackdropClick = false, CloseButton = false,
        MaxWidth = MaxWidth.False, FullWidth = false
    };

    /// <summary>
    /// Subscribed here and removed in Dispose, so a closed dialog stops being refreshed by the
    /// model.
    /// </summary>
    protected override void OnInitialized() => Model.Changed += OnChanged;
    public void Dispose() => Model.Changed -= OnChanged;

    /// <summary>
    /// Notes and tasks saved in the background make the header out of date, so
    /// they refresh the open dialog too (tb-69oj).
    /// </summary>
    void OnChanged() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Applies a change made on the copy, then tells the model it was edited.
    /// </summary>
    void Set(Action change)
    {
        change();
        Model.NotifyEdited();
    }

    void AddNote() => Model.AddNote();

    /// <summary>
    /// The date sent to reviewer is a date and a time in one field, edited as
    /// two. Only the date moves; clearing it also clears the receipt
    /// confirmation.
    /// </summary>
    void SetToReviewerDate(DateTime? date) => Set(() =>
    {
        // Keeps the existing time of day when only the date changes; with no prior value the time
        // starts at midnight, e.g. picking 3/4/2025 with 2:30 PM already set gives 3/4/2025 2:30
        // PM.
        Model.DateSentToReviewer = date is { } d
            ? d.Date + (Model.DateSentToReviewer?.TimeOfDay ?? TimeSpan.Zero)
            : null;
        // A cleared send date leaves nothing to confirm receipt of, so the confirmation goes with
        // it rather than lingering hidden behind the disabled checkbox.
        if (date is null)
            Model.SentConfirmed = false;
    });

    /// <summary>A time cannot be set without a date to put it on.</summary>
    void SetToReviewerTime(TimeSpan? time) => Set(() =>
    {
        // With no date the time change is dropped; a cleared time resets to midnight rather than
        // clearing the date.
        if (Model.DateSentToReviewer is { } date)
            Model.DateSentToReviewer = date.Date + (time ?? TimeSpan.Zero);
    });

    /// <summary>
    /// The blank choice means supersedes nothing and maps to null.
    /// </summary>
    void SetSupersedes(string? id) =>
        Model.SetSupersedes(string.IsNullOrEmpty(id) ? null : Model.Find(id));

    /// <summary>
    /// Opens another record of the same job, used by the revision chain, so you
    /// can move between revisions. Unsaved edits here are not silently dropped:
    /// discarding them is confirmed first.
    /// </summary>
    async Task OpenRelatedAsync(string id)
    {
        var related = Model.Find(id);
        if (related is null) return;

        // Navigating closes this dialog, so unsaved edits are confirmed before being discarded,
        // the same as Cancel.
        if (Model.HasChanges && await DialogService.ShowMessageBoxAsync(
                "Discard changes?", "Changes to this submittal will be lost.",
                yesText: "Discard", cancelText: "Keep editing") != true)
            return;

        // The caller receives the related record and is expected to open it.
        MudDialog.Close(DialogResult.Ok(related));
    }

    async Task SaveAsync()
    {
        // On a failed save the dialog stays open so the error shown can be acted on.
        if (await Model.SaveAsync())
            MudDialog.Close(DialogResult.Ok(true));
    }

    async Task CancelAsync()
    {
        if (Model.HasChanges && await DialogService.ShowMessageBoxAsync(
                "Discard changes?", "Changes to this submittal will be lost.",
                yesText: "Discard", cancelText: "Keep editing") != true)
            return;

        MudDialog.Cancel();
    }
}
