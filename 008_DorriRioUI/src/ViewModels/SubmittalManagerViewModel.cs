/*
 * Runs the submittal manager page. The filter properties are trimmed into query parameters, and
 * the results are stored in the repository. The stored items are kept in _rows, sorted by date,
 * newest first, then by job number. A new submittal is saved through the service right away and
 * put at the top of the list. Other edits are saved by saving the whole repository, after
 * attachment names are refreshed on every row. Uploading an attachment happens at once, but its
 * link on the submittal is kept only by a later SaveAsync. Each operation runs inside the busy
 * wrapper, reports through the snackbar and raises OnChange.
 */
using Cards.Documents;
using Cards.Services;
using System.Net.Mime;
using MudBlazor;
using Dorririo.UI.Services;
using Dorririo.ViewModels;
using Calteto.Blazor;
using Calteto.Repository;

namespace Dorririo.UI.ViewModels;

/// <summary>
/// Manager page logic for job submittals: loading the filtered page, creating, saving, deleting,
/// and managing file attachments (upload, download / open, remove).
/// </summary>
public class SubmittalManagerViewModel : IDisposable
{
    private readonly JobSubmittalFunctionService _submittals;
    private readonly IAttachmentService _attachments;
    private readonly BlazorBrowserService _browser;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;
    /// <summary>
    /// Backs Submittals. A search replaces the list, while create and delete change it in place.
    /// </summary>
    private List<jobSubmittal> _rows = new();

    public SubmittalManagerViewModel(
        JobSubmittalFunctionService submittals,
        IAttachmentService attachments,
        BlazorBrowserService browser,
        BusyService busy,
        ISnackbar snackbar,
        ILocator locator)
    {
        _submittals = submittals;
        _attachments = attachments;
        _browser = browser;
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;
        // Busy state changes re-raise OnChange. Dispose removes this handler.
        _busy.OnChange += Notify;
    }

    public event Action? OnChange;

    public bool IsBusy => _busy.IsBusy;

    public IReadOnlyList<jobSubmittal> Submittals => _rows;

    public jobSubmittal? Selected { get; set; }

    public string SearchText { get; set; } = string.Empty;

    public string JobNumberFilter { get; set; } = string.Empty;

    public string SentByFilter { get; set; } = string.Empty;

    public string DescriptionFilter { get; set; } = string.Empty;

    public string NotesFilter { get; set; } = string.Empty;

    public SubmittalStatus? StatusFilter { get; set; }

    public DateTime? DateStart { get; set; }

    public DateTime? DateEnd { get; set; }

    /// <summary>Status choices offered by the filter dropdown.</summary>
    public static IReadOnlyList<SubmittalStatus> Statuses { get; } = SubmittalStatusNames.All;

    public bool CanCreate
    {
        get
        {
            var user = _locator.Current.CurrentUser();
            return user is not null && CardsAuthAttributeEX.IsCreateAuthorized(user, typeof(jobSubmittal));
        }
    }

    /// <summary>
    /// This edit permission also gates DeleteAsync and AttachAsync.
    /// </summary>
    public bool CanSave
    {
        get
        {
            var user = _locator.Current.CurrentUser();
            return user is not null && CardsAuthAttributeEX.IsEditAuthorized(user, typeof(jobSubmittal));
        }
    }

    /// <summary>
    /// The filters are cleared before searching, so the first load is unfiltered.
    /// </summary>
    public async Task LoadAsync()
    {
        ResetFiltersToDefault();
        await SearchAsync();
    }

    public JobSubmittalQueryParameters BuildQueryParameters() => new()
    {
        Search = SearchText?.Trim() ?? string.Empty,
        JobNumber = JobNumberFilter?.Trim() ?? string.Empty,
        SentBy = SentByFilter?.Trim() ?? string.Empty,
        Description = DescriptionFilter?.Trim() ?? string.Empty,
        Notes = NotesFilter?.Trim() ?? string.Empty,
        Status = StatusFilter,
        Date = DateRangeEX.FromStartEnd(DateStart, DateEnd),
    };

    public async Task SearchAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                // Null filter strings become empty, and the date range is built from DateStart and
                // DateEnd, either of which may be null.
                var parms = BuildQueryParameters();

                var docs = await _submittals.FindAsync(parms);
                // The instances the repository returns are the ones listed, so edits to the rows
                // are what SaveAsync persists.
                var stored = _locator.Repository().StoreItems(docs);
                // Example: rows dated today with job numbers "B" and "A" come before a row from
                // yesterday, and "A" comes before "B".
                _rows = stored.OrderByDescending(s => s.date).ThenBy(s => s.jobNumber).ToList();
            }
            catch (Exception ex)
            {
                // On failure, _rows keeps the previous results.
                _snackbar.Add($"Error loading submittals: {ex.Message}", Severity.Error);
            }
        });

        Notify();
    }

    public void ResetFiltersToDefault()
    {
        SearchText = string.Empty;
        JobNumberFilter = string.Empty;
        SentByFilter = string.Empty;
        DescriptionFilter = string.Empty;
        NotesFilter = string.Empty;
        StatusFilter = null;
        DateStart = null;
        DateEnd = null;
    }

    /// <summary>Creates a new submittal, saves it, and makes it the selected row.</summary>
    public async Task<jobSubmittal?> CreateAsync()
    {
        var user = _locator.Current.CurrentUser();
        if (user is null || !CardsAuthAttributeEX.IsCreateAuthorized(user, typeof(jobSubmittal)))
        {
            _snackbar.Add("You are not authorized to create submittals.", Severity.Warning);
            return null;
        }

        jobSubmittal? created = null;
        await _busy.While(async () =>
        {
            try
            {
                var doc = new jobSubmittal();
                doc.SetAsNew(user);
                doc.date = DateTime.Today;
                doc.status = SubmittalStatus.Created;
                doc.sentBy = (UserLink)user;
                doc.description = "New submittal";
                // The submittal is saved to the server before it is stored. It is inserted at row
                // 0 whatever the current filters or sort order.
                await _submittals.SaveDocument(doc);
                _locator.Repository().StoreItems(new[] { doc });
                _rows.Insert(0, doc);
                Selected = doc;
                created = doc;
                _snackbar.Add("Created submittal.", Severity.Success);
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Error creating submittal: {ex.Message}", Severity.Error);
            }
        });

        Notify();
        // Returns null when the user is not authorized or the creation failed.
        return created;
    }

    public async Task SaveAsync()
    {
        if (!CanSave)
        {
            _snackbar.Add("You are not authorized to save submittals.", Severity.Warning);
            return;
        }

        await _busy.While(async () =>
        {
            try
            {
                // Attachment names are refreshed on every row, so each saved name list matches
                // that row's attachments.
                foreach (var doc in _rows)
                    doc.RefreshAttachmentNames();

                await ManagerSaveLogic.SaveRepositoryAsync(_locator.Repository());
                _snackbar.Add("Saved.", Severity.Success);
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Save failed: {ex.Message}", Severity.Error);
            }
        });

        Notify();
    }

    public async Task DeleteAsync(jobSubmittal doc)
    {
        if (!CanSave)
        {
            _snackbar.Add("You are not authorized to delete submittals.", Severity.Warning);
            return;
        }

        await _busy.While(async () =>
        {
            try
            {
                // When the service returns false, the row and the selection are kept.
                var ok = await _submittals.DeleteAsync(doc);
                if (!ok)
                {
                    _snackbar.Add($"Could not delete submittal {doc.jobNumber} {doc.description}.", Severity.Error);
                    return;
                }

                // The submittal leaves the repository and the list only after the server delete
                // succeeds. The selection is cleared only if it was the deleted submittal.
                _locator.Repository().Remove(doc);
                _rows.Remove(doc);
                if (ReferenceEquals(Selected, doc))
                    Selected = null;

                _snackbar.Add("Submittal deleted.", Severity.Success);
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Failed to delete submittal {doc.jobNumber}: {ex.Message}", Severity.Error);
            }
        });

        Notify();
    }

    /// <summary>
    /// Uploads a picked file, registers it as an <see cref="Attachment"/> on the submittal, and records its
    /// file name. The submittal itself is saved later with <see cref="SaveAsync"/> so the attachment link is
    /// persisted alongside any other edits.
    /// </summary>
    public async Task AttachAsync(jobSubmittal doc, string fileName, Stream content)
    {
        if (!CanSave)
        {
            _snackbar.Add("You are not authorized to attach files.", Severity.Warning);
            return;
        }

        await _busy.While(async () =>
        {
            try
            {
                // The whole stream is buffered in memory. An empty file returns without any
                // message.
                using var buffer = new MemoryStream();
                await content.CopyToAsync(buffer);
                var data = buffer.ToArray();
                if (data.Length == 0)
                    return;

                var attachment = new Attachment
                {
                    Description = fileName,
                    AttachmentType = AttachmentFileType(fileName),
                    Data = data,
                };
                // The new id is assigned before the upload.
                attachment.SetNewId();

                var uploaded = await _attachments.SaveAttachment(attachment);
                if (!uploaded)
                {
                    _snackbar.Add($"Could not upload {fileName}.", Severity.Error);
                    return;
                }

                // The attachment is linked only after a successful upload. The submittal changes
                // in memory only.
                doc.AddAttachment(attachment);
                doc.RefreshAttachmentNames();

                _snackbar.Add($"Attached {fileName}. Save to keep it on the submittal.", Severity.Success);
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Error attaching file: {ex.Message}", Severity.Error);
            }
        });

        Notify();
    }

    /// <summary>Removes the attachment link from the submittal (the file row itself stays on the server).</summary>
    public void RemoveAttachment(jobSubmittal doc, Attachment attachment)
    {
        // Attachments may be null. The names are refreshed in either case.
        doc.Attachments?.Remove(attachment);
        doc.RefreshAttachmentNames();
        Notify();
    }

    /// <summary>Downloads a stored attachment's bytes so the browser opens / saves it.</summary>
    public async Task DownloadAsync(Attachment attachment)
    {
        try
        {
            // Uses the bytes already on the attachment, for example one just uploaded, or loads
            // them by id when there are none.
            var data = attachment.Data is { Length: > 0 }
                ? attachment.Data
                : await _attachments.LoadAttachment(attachment.Id);
            if (data is null || data.Length == 0)
            {
                _snackbar.Add("File is empty.", Severity.Warning);
                return;
            }

            // The description becomes the download file name, with a default when it is blank.
            var fileName = string.IsNullOrWhiteSpace(attachment.Description) ? "submittal-file" : attachment.Description!;
            await _browser.DownloadBytesAsync(fileName, data, ContentType(fileName));
        }
        catch (Exception ex)
        {
            _snackbar.Add($"Could not download file: {ex.Message}", Severity.Error);
        }
    }

    /// <summary>
    /// The extension is lower-cased, so "scan.JPEG" maps to JPG. A file with no extension, or one
    /// not listed, maps to File.
    /// </summary>
    public static AttachmentType AttachmentFileType(string fileName) =>
        Path.GetExtension(fileName).ToLowerInvariant() switch
        {
            ".pdf" => AttachmentType.PDF,
            ".png" => AttachmentType.PNG,
            ".jpg" or ".jpeg" => AttachmentType.JPG,
            _ => AttachmentType.File,
        };

    /// <summary>
    /// Uses the same extension rules to pick the MIME type, with application/octet-stream for
    /// anything not listed.
    /// </summary>
    private static string ContentType(string fileName) =>
        Path.GetExtension(fileName).ToLowerInvariant() switch
        {
            ".pdf" => MediaTypeNames.Application.Pdf,
            ".png" => MediaTypeNames.Image.Png,
            ".jpg" or ".jpeg" => MediaTypeNames.Image.Jpeg,
            _ => MediaTypeNames.Application.Octet,
        };

    private void Notify() => OnChange?.Invoke();

    /// <summary>
    /// Only the busy subscription is released here.
    /// </summary>
    public void Dispose() => _busy.OnChange -= Notify;
}
