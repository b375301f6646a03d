using System.Collections.ObjectModel;
using Cards.Documents;
using Cards.Services;
using Calteto.Repository;

namespace Dorririo.UI.ViewModels;

/// <summary>
/// The rules behind the add/edit submittal dialog, kept apart from Razor so they can be
/// driven without standing up a page. The dialog is a transmittal register: it remembers
/// what was sent, to whom, when it came back, and for how long.
/// </summary>
public sealed class JobSubmittalDialogViewModel
{
    public const string SaveFailedMessage = "Save failed.";

    private readonly IRepository _repository;
    private readonly ILocator _locator;
    private readonly job? _job;
    private readonly bool _canEdit;
    private readonly Func<DateTime> _today;

    // The register an id resolves against, and supersede can be offered from. The dialog holds
    // no query: the page hands in what it already fetched, so edit and supersede never reach
    // past what the lister is doing.
    private readonly Func<IEnumerable<jobSubmittal>> _siblings;

    private readonly List<SubmittalNote> _pendingNotes = [];
    private jobSubmittal? _document;
    private SubmittalType _originalType;
    private SubmittalStatus _originalStatus;
    private DateTime? _originalSent, _originalReceived;
    private int _originalRevision;
    private string? _originalSupersedesId;
    private DateTime? _originalToReviewer;
    private bool _originalConfirmed;
    private ReviewResponse _originalResponse;
    private bool _originalInternal;
    // Edited strings start as the empty string rather than null, so a field that holds nothing
    // still compares equal to its saved value instead of looking like an unsaved edit.
    private string _originalNumber = string.Empty, _originalPhase = string.Empty;
    private string _originalDescription = string.Empty, _originalVia = string.Empty;
    private string _originalLink = string.Empty, _originalSupersedesNumber = string.Empty;
    private string _originalReviewNumber = string.Empty, _originalArea = string.Empty;
    private string _originalReviewer = string.Empty, _originalBall = string.Empty;

    public string Number { get; set; } = string.Empty;
    public string Phase { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string SentVia { get; set; } = string.Empty;
    /// <summary>A document system path, an FTP path, Box. Free text, and that is all it is.</summary>
    public string DocumentLink { get; set; } = string.Empty;
    /// <summary>The staged append. Joins the note log on save.</summary>
    public string NewNoteText { get; set; } = string.Empty;

    public string SupersedesNumber { get; set; } = string.Empty;
    public string ReviewNumber { get; set; } = string.Empty;
    public string Area { get; set; } = string.Empty;
    public string ReviewerName { get; set; } = string.Empty;
    /// <summary>
    /// What the file says, not what the lifecycle says. Holds whatever is typed, empty meaning
    /// fall back to the derived label.
    /// </summary>
    public string BallInCourtText { get; set; } = string.Empty;

    public JobSubmittalDialogViewModel(
        IRepository repository, ILocator locator, job? job, jobSubmittal? existing,
        bool canEdit, Func<DateTime>? today = null,
        Func<IEnumerable<jobSubmittal>>? siblings = null)
    {
        _repository = repository;
        _locator = locator;
        _job = job;
        _document = existing;
        _canEdit = canEdit;
        _today = today ?? (() => DateTime.Today);
        _siblings = siblings ?? (() => []);
        Reset();
    }

    public event Action? Changed;

    public IRepository Repository => _repository;

    public bool IsNew => _document is null;
    public jobSubmittal? Document => _document;
    public bool CanEdit => _canEdit;
    public bool IsSaving { get; private set; }
    public string? SaveError { get; private set; }

    public SubmittalType Type { get; set; }
    public SubmittalStatus Status { get; set; }
    public DateTime? DateSent { get; set; }
    /// <summary>The day the response came back.</summary>
    public DateTime? DateReceived { get; set; }
    /// <summary>The revision number. Zero on the original.</summary>
    public int Revision { get; set; }
    /// <summary>The prior submittal's Id, or null.</summary>
    public string? SupersedesId { get; set; }
    /// <summary>The day the file went to the reviewer.</summary>
    public DateTime? DateSentToReviewer { get; set; }
    public bool SentConfirmed { get; set; }
    public ReviewResponse ReviewResponse { get; set; }
    public bool IsInternalOnly { get; set; }

    /// <summary>
    /// The prior revisions this one can supersede: every other row in the register. A
    /// superseded revision may itself carry a later one, so the choice only excludes the
    /// submittal being edited.
    /// </summary>
    public IReadOnlyList<jobSubmittal> SupersedeChoices =>
        _siblings()
            .Where(s => !ReferenceEquals(s, _document) && s.Id != _document?.Id)
            .OrderBy(s => s.number, StringComparer.OrdinalIgnoreCase)
            .ThenBy(s => s.revision)
            .ToList();

    /// <summary>Records what the picker chose, by Id for the link and by number for the display.</summary>
    public void SetSupersedes(jobSubmittal? prior)
    {
        SupersedesId = prior?.Id;
        SupersedesNumber = prior?.number ?? string.Empty;
        NotifyEdited();
    }

    /// <summary>
    /// This submittal's own revision chain, read-only, from the prior revision (or the number
    /// the register names when the prior row is gone) through this revision down to whatever
    /// superseded it. Empty when the submittal stands alone.
    /// </summary>
    public IReadOnlyList<SubmittalChainEntry> Chain
    {
        get
        {
            var siblings = _siblings().ToList();
            var byId = siblings.Where(s => !string.IsNullOrEmpty(s.Id))
                               .GroupBy(s => s.Id!).ToDictionary(g => g.Key, g => g.First());
            var entries = new List<SubmittalChainEntry>();
            var seen = new HashSet<string>();
            if (_document is not null) seen.Add(_document.Id); // a cycle must not hang the UI

            // Walk to the prior revision. One that was hard-deleted keeps the number the link
            // recorded, so the timeline holds what the history cannot show.
            var older = new List<SubmittalChainEntry>();
            var probe = SupersedesId;
            var probeNumber = SupersedesNumber;
            // The walk stops at a missing Id or at an Id already seen, so a supersede loop ends
            // instead of spinning. The current document's own Id is seeded first, so a prior row
            // that links back to this one is never listed twice.
            while (!string.IsNullOrEmpty(probe) && seen.Add(probe))
            {
                if (byId.TryGetValue(probe, out var prior))
                {
                    older.Insert(0, new SubmittalChainEntry(prior.Id, prior.number, prior.revision, false));
                    probe = prior.supersedesId;
                }
                else
                {
                    // A prior Id that no longer resolves leaves only the number recorded with the
                    // link; it is shown with revision 0 and no Id, and the walk ends there because
                    // nothing further back can be read.
                    older.Insert(0, new SubmittalChainEntry(null, probeNumber, 0, false));
                    break;
                }
            }
            // A link name the client still holds when its target row is gone stands in for it.
            if (string.IsNullOrEmpty(SupersedesId) && !string.IsNullOrWhiteSpace(SupersedesNumber))
                older.Insert(0, new SubmittalChainEntry(null, SupersedesNumber, 0, false));
            entries.AddRange(older);

            entries.Add(new SubmittalChainEntry(
                _document?.Id, string.IsNullOrWhiteSpace(Number) ? "This submittal" : Number.Trim(),
                Revision, true));

            // And forward to whatever superseded it, if the register is in hand.
            var next = _document;
            while (next is not null)
            {
                // seen.Add runs inside the predicate, so a row whose Id was already walked is
                // skipped as a superseder. Only the first superseder found is followed; a second
                // row superseding the same revision is not shown.
                var superseder = siblings.FirstOrDefault(s => s.supersedesId == next.Id && seen.Add(s.Id));
                if (superseder is null) break;
                entries.Add(new SubmittalChainEntry(superseder.Id, superseder.number, superseder.revision, false));
                next = superseder;
            }

            // A lone entry is only this submittal itself, so it is replaced by an empty list and
            // the chain is hidden unless there is at least one neighbour.
            return entries.Count > 1 ? entries : new List<SubmittalChainEntry>();
        }
    }

    /// <summary>The in-hand register row an id names, or null. Links are clickable by number.</summary>
    public jobSubmittal? Find(string? id) =>
        string.IsNullOrEmpty(id) ? null : _siblings().FirstOrDefault(s => s.Id == id);

    // Who has it: the typed text, else the label the status derives.
    public string? BallInCourtDisplay =>
        string.IsNullOrWhiteSpace(BallInCourtText) ? SubmittalDashboard.BallInCourt(Status, IsInternalOnly) : BallInCourtText.Trim();
    /// <summary>True while the day the file went to the reviewer is known but not confirmed.</summary>
    public bool SentToReviewerUnconfirmed => DateSentToReviewer.HasValue && !SentConfirmed;
    public string Heading
    {
        get
        {
            var job = _document?.jobNumber ?? _job?.number;
            var contractNo = string.IsNullOrWhiteSpace(Number) ? null : Number.Trim();
            var heading = IsNew ? "New submittal" : $"Submittal {contractNo}".Trim();
            return string.IsNullOrWhiteSpace(job) ? heading : $"{heading} · Job {job}";
        }
    }

    /// <summary>The who-has-it line for the current status; see <see cref="SubmittalDashboard"/>.</summary>
    public string BallInCourt => BallInCourtDisplay!;
    public string NextAction => SubmittalDashboard.NextAction(Status);

    /// <summary>Days since the file went to the reviewer, while it is out. Null otherwise.</summary>
    public int? DaysOut
    {
        get
        {
            // Days out count only while the status is Sent or WaitingApproval, a send date exists
            // and no response date is set; a received date stops the count even if the status has
            // not moved yet.
            if ((Status is not (SubmittalStatus.Sent or SubmittalStatus.WaitingApproval))
                || DateSent is not { } sent || DateReceived is not null) return null;
            // Both sides are taken to the date, so the hour of day never counts. Sent on the 3rd
            // and read on the 10th gives 7. A send date later than today is held at 0 rather than
            // going negative.
            return Math.Max(0, (_today().Date - sent.Date).Days);
        }
    }

    /// <summary>A submittal needs at least a description or a contract number to be findable.</summary>
    public bool NeedsNumberOrDescription =>
        string.IsNullOrWhiteSpace(Number) && string.IsNullOrWhiteSpace(Description);

    public bool HasChanges =>
        _pendingNotes.Count > 0
        || !string.IsNullOrWhiteSpace(NewNoteText)
        || Number != _originalNumber
        || Phase != _originalPhase
        || Description != _originalDescription
        || Type != _originalType
        || Status != _originalStatus
        || DateSent != _originalSent
        || DateReceived != _originalReceived
        || SentVia != _originalVia
        || DocumentLink != _originalLink
        || Revision != _originalRevision
        || SupersedesId != _originalSupersedesId
        || SupersedesNumber != _originalSupersedesNumber
        || ReviewNumber != _originalReviewNumber
        || Area != _originalArea
        || ReviewerName != _originalReviewer
        || DateSentToReviewer != _originalToReviewer
        || SentConfirmed != _originalConfirmed
        || ReviewResponse != _originalResponse
        || BallInCourtText != _originalBall
        || IsInternalOnly != _originalInternal
        || (IsNew && !NeedsNumberOrDescription);

    /// <summary>
    /// Saving needs edit rights, no save in flight, something to save and either a number or a
    /// description.
    /// </summary>
    public bool CanSave => _canEdit && !IsSaving && HasChanges && !NeedsNumberOrDescription;

    /// <summary>
    /// Tasks and appointments attach once the submittal exists and has an Id.
    /// </summary>
    public bool CanAddTasks => !IsNew && _document?.Id is { Length: > 0 };

    /// <summary>The note log, saved and pending, newest first.</summary>
    public IReadOnlyList<SubmittalNoteRow> Notes
    {
        get
        {
            var rows = new List<SubmittalNoteRow>();
            if (_document is not null)
            {
                rows.AddRange(_document.NoteLog.Select(n =>
                    new SubmittalNoteRow(n.text, n.on, n.by?.DisplayName, false)));
            }
            rows.AddRange(_pendingNotes.Select(n =>
                new SubmittalNoteRow(n.text, n.on, n.by?.DisplayName, true)));
            return rows.OrderByDescending(r => r.On).ToList();
        }
    }

    /// <summary>
    /// Every date the record already carries, laid out, so a PM reads where the submittal sits
    /// and how long it has been there.
    /// </summary>
    public IReadOnlyList<SubmittalTimelineEntry> Timeline
    {
        get
        {
            var rows = new List<SubmittalTimelineEntry>();
            if (_document is not null)
            {
                foreach (var change in _document.StatusHistory)
                {
                    var by = change.by?.DisplayName;
                    rows.Add(new SubmittalTimelineEntry(change.on,
                        $"{SubmittalStatusNames.DisplayName(change.from)} to "
                        + $"{SubmittalStatusNames.DisplayName(change.to)}"
                        + (by is { Length: > 0 } ? $" ({by})" : string.Empty), false));
                }
            }
            if (DateSent is { } sent) rows.Add(new SubmittalTimelineEntry(sent,
                string.IsNullOrWhiteSpace(SentVia) ? "Sent" : $"Sent via {SentVia.Trim()}", false));
            if (DateSentToReviewer is { } toReviewer) rows.Add(new SubmittalTimelineEntry(toReviewer,
                SentToReviewerUnconfirmed ? "Sent to reviewer (unconfirmed)" : "Sent to reviewer (confirmed)",
                false));
            // A response given without a received date is placed at today, so it still sorts into
            // the timeline.
            if (ReviewResponse is not ReviewResponse.None) rows.Add(new SubmittalTimelineEntry(
                DateReceived ?? _today(),
                $"Reviewer response: {ReviewResponseNames.DisplayName(ReviewResponse)}", false));
            if (DateReceived is { } received) rows.Add(
                new SubmittalTimelineEntry(received, "Response received", false));
            // The move being made right now, shown pending until the file is saved.
            if (Status != _originalStatus)
                rows.Add(new SubmittalTimelineEntry(_today(),
                    $"{SubmittalStatusNames.DisplayName(_originalStatus)} to "
                    + $"{SubmittalStatusNames.DisplayName(Status)}", true));
            return rows.OrderBy(r => r.When).ToList();
        }
    }

    public void NotifyEdited()
    {
        SaveError = null;
        Changed?.Invoke();
    }

    /// <summary>
    /// Files the typed note into the note log. The note is dated and carries the current user.
    /// A blank note or a view-only file ignores it.
    /// </summary>
    public bool AddNote()
    {
        var text = NewNoteText?.Trim();
        if (string.IsNullOrEmpty(text) || !_canEdit) return false;
        var entry = new SubmittalNote
        {
            text = text,
            on = DateTime.Now,
            by = (UserLink)_locator.Current.CurrentUser(),
        };
        entry.SetAsNew();
        _pendingNotes.Add(entry);
        NewNoteText = string.Empty;
        NotifyEdited();
        return true;
    }

    public async Task<bool> SaveAsync()
    {
        // CanSave also blocks a second save while IsSaving is set, so a double click does not
        // write twice.
        if (!CanSave) return false;
        IsSaving = true;
        SaveError = null;
        Changed?.Invoke();

        var created = false;
        var doc = _document;
        try
        {
            // An unfinished note travels with the save rather than being lost to one left unclicked.
            if (!string.IsNullOrWhiteSpace(NewNoteText)) AddNote();

            if (doc is null)
            {
                doc = new jobSubmittal();
                doc.SetNewId();
                doc.CompanyId = _locator.GetCompanyId();
                doc.jobId = _job?.Id;
                doc.jobNumber = _job?.number ?? string.Empty;
                // The send date is cleared here and set from DateSent in Apply just below.
                doc.date = default;
                created = true;
            }

            Apply(doc);

            // New documents must be registered before the repository will save them.
            if (created) _repository.StoreNew(doc);

            await _repository.SaveChanges(new IDocument[] { doc });
            // The save is treated as failed while the record is still listed as new or still has
            // unsaved changes, even when SaveChanges threw nothing. A record created in this call
            // is then removed again, so a later attempt builds a fresh one.
            if (NeedsStore(doc))
            {
                SaveError = SaveFailedMessage;
                if (created) { _repository.Delete(doc); doc = null; }
                else foreach (var note in _pendingNotes) doc.NoteLog.Remove(note);
                return false;
            }

            // The saved record becomes the baseline: pending notes are dropped because Apply moved
            // them into the note log, and Reset reloads every original so HasChanges reads false.
            _document = doc;
            _pendingNotes.Clear();
            Reset();
            return true;
        }
        catch (Exception)
        {
            SaveError = SaveFailedMessage;
            // Only a record created in this call is rolled back. An existing record keeps whatever
            // Apply wrote to it but the pending notes, and the dialog fields are left as typed so
            // the user can try again.
            if (created && doc is not null)
            {
                // A failure while rolling back is swallowed so that the save error shown is the
                // one reported.
                try { _repository.Delete(doc); } catch (Exception) { }
            }
            else if (doc is not null) foreach (var note in _pendingNotes) doc.NoteLog.Remove(note);
            return false;
        }
        finally
        {
            // IsSaving is cleared and listeners are told on every path, success, failure or
            // exception, so the dialog never stays stuck in the saving state.
            IsSaving = false;
            Changed?.Invoke();
        }
    }

    private void Apply(jobSubmittal doc)
    {
        var user = _locator.Current.CurrentUser();
        doc.number = Number.Trim();
        doc.phase = Phase.Trim();
        doc.description = Description.Trim();
        doc.submittalType = Type;
        doc.date = DateSent;
        doc.dateReceived = DateReceived;
        doc.sentVia = SentVia.Trim();
        doc.documentLink = DocumentLink.Trim();
        doc.revision = Revision;
        // An empty Id is stored as null, so an empty string never reads as a link to a prior
        // revision.
        doc.supersedesId = string.IsNullOrEmpty(SupersedesId) ? null : SupersedesId;
        doc.supersedesNumber = SupersedesNumber.Trim();
        doc.reviewNumber = ReviewNumber.Trim();
        doc.area = Area.Trim();
        doc.reviewerName = ReviewerName.Trim();
        doc.dateSentToReviewer = DateSentToReviewer;
        doc.sentConfirmed = SentConfirmed;
        doc.reviewResponse = ReviewResponse;
        doc.ballInCourt = BallInCourtText.Trim();
        doc.isInternalOnly = IsInternalOnly;
        // The status is compared with the record, not with the dialog's original, so a value put
        // back by hand to what is stored records no change.
        if (Status != doc.status)
        {
            doc.ChangeStatus(Status, (UserLink)user, DateTime.Now);
            // Marking it submitted records who sent it, unless someone already has.
            if (Status == SubmittalStatus.Sent && doc.sentBy is null) doc.sentBy = (UserLink)user;
        }
        foreach (var note in _pendingNotes)
        {
            doc.NoteLog.Add(note);
        }
    }

    private bool NeedsStore(jobSubmittal doc) =>
        _repository.NewItems<jobSubmittal>().Any(item => ReferenceEquals(item, doc))
        || doc.HasChanges();

    private void Reset()
    {
        var doc = _document;
        // Each original is assigned in the same statement as its field, so the two start equal and
        // HasChanges is false right after a load or a save.
        _originalNumber = Number = doc?.number ?? string.Empty;
        _originalPhase = Phase = doc?.phase ?? string.Empty;
        _originalDescription = Description = doc?.description ?? string.Empty;
        // A new record starts as a shop drawing with status Created, revision 0 and no reviewer
        // response.
        Type = _originalType = doc?.submittalType ?? SubmittalType.ShopDrawings;
        Status = _originalStatus = doc?.status ?? SubmittalStatus.Created;
        _originalSent = DateSent = doc?.date;
        _originalReceived = DateReceived = doc?.dateReceived;
        _originalVia = SentVia = doc?.sentVia ?? string.Empty;
        _originalLink = DocumentLink = doc?.documentLink ?? string.Empty;
        Revision = _originalRevision = doc?.revision ?? 0;
        _originalSupersedesId = SupersedesId = doc?.supersedesId;
        _originalSupersedesNumber = SupersedesNumber = doc?.supersedesNumber ?? string.Empty;
        _originalReviewNumber = ReviewNumber = doc?.reviewNumber ?? string.Empty;
        _originalArea = Area = doc?.area ?? string.Empty;
        _originalReviewer = ReviewerName = doc?.reviewerName ?? string.Empty;
        _originalToReviewer = DateSentToReviewer = doc?.dateSentToReviewer;
        SentConfirmed = _originalConfirmed = doc?.sentConfirmed ?? false;
        ReviewResponse = _originalResponse = doc?.reviewResponse ?? ReviewResponse.None;
        _originalBall = BallInCourtText = doc?.ballInCourt ?? string.Empty;
        IsInternalOnly = _originalInternal = doc?.isInternalOnly ?? false;
        // Clearing the staged note also keeps a note already filed from being counted as a change
        // again.
        NewNoteText = string.Empty;
    }
}
