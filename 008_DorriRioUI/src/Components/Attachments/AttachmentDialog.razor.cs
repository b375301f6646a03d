/*
 * A Blazor dialog component that lets a user review and change an item's file attachments, keeping
 * edits pending until Done. After loading, it records which attachment instances were already on
 * the item. Each row's state comes from comparing the item's current files with that record and
 * with the adds and removes staged in an AttachmentDraft. Done uploads staged files through the
 * attachment service, adds them to the item, then applies the draft. Cancel clears the draft and
 * removes files saved to the item since the dialog opened. After each change the dialog's backdrop
 * option is reset from the dirty state, and item property changes trigger a re-render until
 * disposal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Dorririo.UI.Services;
using Dorririo.UI.Tasks;
using Calteto.Blazor;
using Calteto.Repository;
using IDialogService = MudBlazor.IDialogService;

namespace Dorririo.UI.Components.Attachments;

/// <summary>Editor dialog for a document's file attachments.</summary>
public partial class AttachmentDialog : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Pending adds and removes; the item is changed from it only when Done calls
    /// ApplyChangesAsync.
    /// </summary>
    private readonly AttachmentDraft _files = new();
    private bool _loading = true;
    /// <summary>
    /// Compares by reference, so a file counts as original only if it is the same instance, not
    /// merely equal. It is filled once, in the finally block of OnInitializedAsync.
    /// </summary>
    private readonly HashSet<Attachment> _original = new(ReferenceEqualityComparer.Instance);
    /// <summary>
    /// Keeps the instance that was subscribed to, so DisposeAsync unsubscribes from that same
    /// object even if the Item parameter is later replaced.
    /// </summary>
    private INotifyPropertyChanged? _itemHook;
    private ElementReference _root;
    private bool _disposed;
    /// <summary>
    /// Set while the discard prompt is open so a second Escape or Cancel does not open another
    /// prompt.
    /// </summary>
    private bool _confirming;
    /// <summary>
    /// Set once Done has applied the draft. The snackbar's undo callback can still run after that,
    /// and it uses this flag to restore the file on the item instead of staging it.
    /// </summary>
    private bool _applied;
    private string? _message;
    private bool _messageIsError;

    /// <summary>The item whose files are being edited.</summary>
    [Parameter, EditorRequired] public IAttachmentDialogSource Item { get; set; } = null!;

    /// <summary>Opens in read-only view, all editing off with no change notice shown.</summary>
    [Parameter] public bool ReadOnly { get; set; }

    /// <summary>
    /// Every editing path checks this, and Done checks it again after each await because the item
    /// may become read-only during an upload.
    /// </summary>
    private bool IsReadOnly => ReadOnly || Item.IsReadOnly;

    [CascadingParameter] private IMudDialogInstance? MudDialog { get; set; }

    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IDialogService Dialogs { get; set; } = null!;

    /// <summary>The options for the dialog holding this editor.</summary>
    public static DialogOptions Options() =>
        TaskEditorDialog.Options() with
        {
            MaxWidth = MaxWidth.Small,
            BackdropClick = false,
            // Escape reaches the guard instead
            CloseOnEscapeKey = false,
            CloseButton = false,
        };

    /// <summary>What to call an attachment in the list: its description, or the
    /// type when there is none.</summary>
    public static string Label(Attachment attachment) =>
        string.IsNullOrWhiteSpace(attachment.Description)
            ? attachment.AttachmentType.ToString()
            : attachment.Description;

    /// <summary>
    /// Falls back to an empty collection when the document has none, so callers never null-check. A
    /// new empty collection is created on each such access.
    /// </summary>
    private IEnumerable<Attachment> Existing => Item.Document.Attachments
        ?? new ObservableDocumentCollection<Attachment>();

    /// <summary>
    /// Also dirty when a file is on the item but not in the snapshot, as with files the item saved
    /// through AddFileAsync or PasteFileAsync. This drives the discard prompt and the backdrop
    /// setting.
    /// </summary>
    private bool Dirty => _files.HasChanges
                          || Existing.Any(file => !_original.Contains(file));

    private IReadOnlyList<FileRow> Rows
    {
        get
        {
            var rows = new List<FileRow>();
            foreach (var file in Existing)
            {
                // Pending removal takes priority, so a file that is both new and pending removal
                // shows as Removed. Otherwise snapshot membership decides between Kept and Added.
                var state = _files.PendingRemoves.Contains(file)
                    ? FileState.Removed
                    : _original.Contains(file) ? FileState.Kept : FileState.Added;
                rows.Add(new FileRow(file, state));
            }

            foreach (var file in _files.PendingAdds)
            {
                // Staged files that already appear on the item are skipped, by reference, so they
                // are not listed twice.
                if (!rows.Exists(row => ReferenceEquals(row.File, file)))
                {
                    rows.Add(new FileRow(file, FileState.Added));
                }
            }

            return rows;
        }
    }

    /// <summary>
    /// Rebuilds Rows on each access. It counts staged files and files saved to the item since load
    /// alike.
    /// </summary>
    private int AddedCount => Rows.Count(r => r.State == FileState.Added);

    private string ChangeText
    {
        get
        {
            var parts = new List<string>();
            if (AddedCount > 0)
            {
                parts.Add(AddedCount == 1 ? "1 file added" : $"{AddedCount} files added");
            }

            if (_files.PendingRemoves.Count > 0)
            {
                parts.Add($"{_files.PendingRemoves.Count} to remove");
            }

            // For example, two added and one pending removal gives "2 files added · 1 to remove.
            // Done keeps the changes."; with no changes it is empty.
            return parts.Count == 0 ? string.Empty : string.Join(" · ", parts) + ". Done keeps the changes.";
        }
    }

    /// <inheritdoc />
    protected override async Task OnInitializedAsync()
    {
        _itemHook = Item;
        // Subscribed before loading, so changes raised while attachments load also re-render the
        // dialog.
        Item.PropertyChanged += OnItemChanged;

        try
        {
            await Item.LoadAttachmentsAsync();

            var service = Item.Locator.Resolve<IAttachmentService>();
            // The null-conditional Count comparison is false when the collection is null, so
            // thumbnails are requested only for a non-empty list.
            if (service is not null && Item.Document.Attachments?.Count > 0)
            {
                await service.LoadThumbnails(Item.Document);
            }
        }
        catch (Exception ex)
        {
            await Item.Locator.SendErrorAsync(ex);
            // A load failure does not close the dialog: the error is sent on and shown inline, and
            // the snapshot below is still taken from whatever loaded.
            Note("Could not load the files. The list may be incomplete.", error: true);
        }
        finally
        {
            // The files already on the item are the starting point
            foreach (var file in Existing)
            {
                _original.Add(file);
            }

            // Cleared in finally so the paste shortcut is enabled even after a failed load.
            _loading = false;
        }
    }

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await ElementFocus.TryAsync(() => _root.FocusAsync().AsTask());
        }
    }

    // Re-render when the item behind the dialog changes
    private async void OnItemChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (_disposed)
        {
            return;
        }

        try
        {
            // InvokeAsync runs the re-render on the renderer's dispatcher. _disposed is checked
            // again inside because the component may be disposed while the call is queued.
            await InvokeAsync(() =>
            {
                if (!_disposed)
                {
                    StateHasChanged();
                }
            });
        }
        catch (Exception ex)
        {
            await DispatchExceptionAsync(ex);
        }
    }

    private async Task OnKey(KeyboardEventArgs e)
    {
        if (e.Key == "Escape")
        {
            // Escape goes through Cancel so unsaved changes still get the discard prompt; the
            // dialog's own Escape close is turned off in Options.
            await Cancel();
            return;
        }

        // Accepts Ctrl or Meta with either case of V.
        if ((e.CtrlKey || e.MetaKey) && (e.Key == "v" || e.Key == "V"))
        {
            if (!_loading && !IsReadOnly)
            {
                await Paste();
            }
        }
    }

    /// <summary>Picks a file and stages it, or lets the item add one itself.</summary>
    private async Task Add()
    {
        if (IsReadOnly)
        {
            return;
        }

        _message = null;
        try
        {
            // With a picker service the chosen file is only staged. Without one, the item adds the
            // file itself, and that file then shows as Added because it is not in the snapshot.
            var filePicker = Item.Locator.Current.GetService<ITaskFilePicker>();
            if (filePicker is not null)
            {
                var pick = await filePicker.PickAsync();
                // A null pick or one without payload means nothing was chosen, so it returns with
                // no message.
                if (pick is null || !AttachmentPick.HasPayload(pick.Type, pick.Data))
                {
                    return;
                }

                StagePicked(pick);
                await SyncBackdrop();
                return;
            }

            await Item.AddFileAsync();
        }
        catch (Exception ex) when (AttachmentPick.IsUserCancel(ex))
        {
        }
        catch (Exception ex)
        {
            await ReportAttachmentFailure(ex);
        }
    }

    private async Task Paste()
    {
        if (IsReadOnly)
        {
            return;
        }

        _message = null;
        try
        {
            var filePicker = Item.Locator.Current.GetService<ITaskFilePicker>();
            if (filePicker is not null)
            {
                var pick = await filePicker.PasteAsync();
                if (pick is null || !AttachmentPick.HasPayload(pick.Type, pick.Data))
                {
                    return;
                }

                StagePicked(pick);
                await SyncBackdrop();
                return;
            }

            await Item.PasteFileAsync();
        }
        catch (Exception ex) when (AttachmentPick.IsUserCancel(ex))
        {
        }
        catch (Exception ex)
        {
            await ReportAttachmentFailure(ex);
        }
    }

    private void StagePicked(TaskFilePick pick)
    {
        if (IsReadOnly)
        {
            return;
        }

        // TryCreate returns null for content it cannot use. The warning is shown only when bytes
        // were supplied, so an empty pick stays silent.
        var attachment = AttachmentPick.TryCreate(pick.Name, pick.Data);
        if (attachment is null)
        {
            if (pick.Data is { Length: > 0 })
            {
                Snackbar.Add(AttachmentPick.UnsupportedFileMessage(pick.Name), Severity.Warning);
            }

            return;
        }

        attachment.SetAsNew();
        _files.StageAdd(attachment);
        Note("Added " + Label(attachment) + ".");
    }

    private async Task ReportAttachmentFailure(Exception ex)
    {
        await Item.Locator.SendErrorAsync(ex);
        Snackbar.Add("Could not add the attachment.", Severity.Error);
        Note("Could not add the attachment. Check the file is a PDF, PNG or JPG and try again.", error: true);
    }

    /// <summary>
    /// Add, Paste and StageRemove clear _message first, so a stale note does not remain beside a
    /// new action.
    /// </summary>
    private void Note(string text, bool error = false)
    {
        _message = text;
        _messageIsError = error;
    }

    private async Task StageRemove(FileRow row)
    {
        if (IsReadOnly)
        {
            return;
        }

        _message = null;
        // A file neither in the snapshot nor staged was saved to the item during this session, so
        // it is removed from the item directly rather than staged.
        if (!_original.Contains(row.File) && !_files.IsPendingAdd(row.File))
        {
            await Item.RemoveSavedAttachmentAsync(row.File);
            await SyncBackdrop();
            return;
        }

        // Captured before StageRemove changes the draft, because undo needs to know whether to
        // stage the file as an add again or just withdraw the removal.
        var wasAdd = _files.IsPendingAdd(row.File);

        // If the draft reports no change, no undo snackbar is shown.
        if (!_files.StageRemove(row.File))
        {
            return;
        }

        var attachment = row.File;

        Snackbar.Add("Attachment removed.", Severity.Info, config =>
        {
            config.Action = "Undo";
            config.ActionColor = Color.Primary;
            // The undo action stays available for 8000 ms, which is 8 seconds.
            config.VisibleStateDuration = 8000;
            config.OnClick = async _ =>
            {
                // ShouldUndo decides, from whether the draft was already applied and whether the
                // file was a staged add, if the click still does anything.
                if (!AttachmentDraft.ShouldUndo(_applied, wasAdd) || IsReadOnly)
                {
                    return;
                }

                if (_applied)
                {
                    // The changes are already saved: put the file back on the item instead of staging it
                    try
                    {
                        await Item.AddSavedAttachmentAsync(attachment);
                    }
                    catch (Exception)
                    {
                        // If restoring the saved file fails, the undo ends quietly without
                        // re-rendering.
                        return;
                    }
                }
                else if (wasAdd)
                {
                    _files.StageAdd(attachment);
                }
                else
                {
                    _files.UndoRemove(attachment);
                }

                // Backdrop sync and re-render go through InvokeAsync because this callback is
                // raised by the snackbar, not by the component's own event handling.
                await InvokeAsync(async () =>
                {
                    await SyncBackdrop();
                    StateHasChanged();
                });
            };
        });
        await SyncBackdrop();
        await ElementFocus.TryAsync(() => _root.FocusAsync().AsTask());
    }

    private async Task Undo(FileRow row)
    {
        if (IsReadOnly)
        {
            return;
        }

        _files.UndoRemove(row.File);
        await SyncBackdrop();
        await ElementFocus.TryAsync(() => _root.FocusAsync().AsTask());
    }

    private async Task Cancel()
    {
        if (_confirming)
        {
            return;
        }

        if (Dirty)
        {
            _confirming = true;
            try
            {
                var discard = await Dialogs.ShowMessageBoxAsync(
                    "Unsaved changes",
                    "Discard unsaved changes?",
                    yesText: "Discard",
                    cancelText: "Keep editing");
                // Both No and a dismissed box (null) keep the dialog open; only an explicit true
                // discards.
                if (discard != true)
                {
                    return;
                }
            }
            finally
            {
                _confirming = false;
            }
        }

        // Drop the staged changes and take back files saved while the dialog was open
        _files.Clear();
        // ToList copies the query before removals change the item's collection during the loop.
        foreach (var file in Existing.Where(file => !_original.Contains(file)).ToList())
        {
            await Item.RemoveSavedAttachmentAsync(file);
        }

        MudDialog?.Cancel();
    }

    private async Task Done()
    {
        if (IsReadOnly)
        {
            await Cancel();
            return;
        }

        // Upload the staged files first
        var service = Item.Locator.Resolve<IAttachmentService>();
        // Copied with ToArray because CommitUploaded changes PendingAdds while the loop runs.
        foreach (var attachment in _files.PendingAdds.ToArray())
        {
            try
            {
                if (IsReadOnly)
                {
                    return;
                }

                // With no attachment service registered, upload is skipped but the file is still
                // added to the item.
                if (service is not null && !await service.SaveAttachment(attachment))
                {
                    Snackbar.Add("Could not add the attachment.", Severity.Error);
                    // Stops on the first failure. Files already uploaded stay on the item, and the
                    // rest stay staged with the dialog open.
                    return;
                }

                if (IsReadOnly)
                {
                    return;
                }

                await Item.AddSavedAttachmentAsync(attachment);
                _files.CommitUploaded(attachment);
            }
            catch (Exception ex)
            {
                await ReportAttachmentFailure(ex);
                return;
            }
        }

        if (IsReadOnly)
        {
            return;
        }

        await Item.ApplyChangesAsync(_files);
        // Set after the draft is applied, so later undo clicks restore files on the item directly.
        _applied = true;
        MudDialog?.Close(DialogResult.Ok(true));
    }

    private async Task SyncBackdrop()
    {
        if (MudDialog is null)
        {
            return;
        }

        // Built from Options() so the other settings stay fixed; only backdrop clicks follow the
        // dirty state.
        await MudDialog.SetOptionsAsync(
            Options() with { BackdropClick = TaskLinkDraft.AllowBackdrop(Dirty) });
    }

    private async Task OpenFile(Attachment attachment)
    {
        try
        {
            // The item gets the first try. Only when it reports false is a staged file with bytes
            // shown from memory, since it has not been uploaded yet.
            if (await Item.OpenFileAsync(attachment))
            {
                return;
            }

            if (_files.IsPendingAdd(attachment) && attachment.Data is { Length: > 0 })
            {
                await ShowStaged(attachment);
            }
        }
        catch (Exception ex)
        {
            await Item.Locator.SendErrorAsync(ex);
            Snackbar.Add("Could not open the attachment.", Severity.Error);
        }
    }

    private async Task ShowStaged(Attachment attachment)
    {
        var browser = Item.Locator.Resolve<BlazorBrowserService>();
        if (browser is null || attachment.Data is not { Length: > 0 })
        {
            return;
        }

        // Falls back to "attachment" as the name. PDFs open through the browser service; other
        // types are downloaded.
        var name = string.IsNullOrWhiteSpace(attachment.Description) ? "attachment" : attachment.Description;
        if (attachment.AttachmentType == AttachmentType.PDF)
        {
            await browser.OpenPdfAsync(attachment.Data, name);
        }
        else
        {
            await browser.DownloadBytesAsync(name, attachment.Data);
        }
    }

    private string RowClass(FileRow r) => r.State switch
    {
        FileState.Removed => "tasks-gl-link tasks-gl-removed",
        FileState.Added => "tasks-gl-link tasks-gl-added",
        _ => "tasks-gl-link",
    };

    private static string? ThumbSrc(Attachment attachment)
    {
        if (attachment.Thumbnail is not { Length: > 0 })
        {
            return null;
        }

        // Only JPG is labelled image/jpeg; every other type is labelled png in the data URI.
        var kind = attachment.AttachmentType == AttachmentType.JPG ? "jpeg" : "png";
        return "data:image/" + kind + ";base64," + Convert.ToBase64String(attachment.Thumbnail);
    }

    private static string TypeIcon(Attachment attachment) => attachment.AttachmentType switch
    {
        AttachmentType.PDF => Icons.Material.Outlined.PictureAsPdf,
        AttachmentType.JPG or AttachmentType.PNG => Icons.Material.Outlined.Image,
        _ => Icons.Material.Outlined.InsertDriveFile,
    };

    private static string TypeText(Attachment attachment) => attachment.AttachmentType switch
    {
        AttachmentType.PDF => "PDF",
        AttachmentType.PNG => "PNG",
        AttachmentType.JPG => "JPG",
        _ => "File",
    };

    /// <inheritdoc />
    public ValueTask DisposeAsync()
    {
        // Set before unsubscribing so any OnItemChanged call already running skips its re-render.
        _disposed = true;
        if (_itemHook is not null)
        {
            _itemHook.PropertyChanged -= OnItemChanged;
        }

        return ValueTask.CompletedTask;
    }

    private sealed record FileRow(Attachment File, FileState State);

    private enum FileState
    {
        Kept,
        Removed,
        Added,
    }
}
