/*
 * Shows a modal editor for one job price line and its bid price rows, built directly as a render
 * tree with MudBlazor components. On open it copies the line into a local draft so fields can be
 * typed at once, then asynchronously opens a JobExtraEditSession and from then on reads and writes
 * that session's draft. Switching the bid number reloads the bid price rows through the session.
 * Save hands the session's changes over in one call and closes; Cancel or the close button may ask
 * before discarding. While prices load, and while the session is missing after a failed load, Save
 * stays disabled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Jobs;
using Calteto.Tools;
using EnumEX = Calteto.Tools.EnumEX;

namespace Dorririo.UI.Components.JobComponents;

/// <summary>
/// A dialog holding a job price line. The line and its bid prices are edited in
/// memory through <see cref="JobExtraEditSession"/>; Save commits them at once.
/// Closing the dialog without saving discards the session.
/// </summary>
public class JobExtraEditDialog : ComponentBase
{
    /// <summary>The bound job price line.</summary>
    [Parameter, EditorRequired] public jobExtra Extra { get; set; } = null!;

    /// <summary>The job price's parent screen.</summary>
    [Parameter, EditorRequired] public IJobExtrasScreen Screen { get; set; } = null!;

    /// <summary>
    /// The dialog instance cascaded by MudBlazor's dialog provider; used to set options after load
    /// and to close with Ok or Cancel.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>
    /// Used only to show the discard confirmation when cancelling with unsaved changes.
    /// </summary>
    [Inject] private IDialogService DialogService { get; set; } = null!;

    /// <summary>
    /// True while SaveAsync runs; it disables Save, Cancel and the header close button so a second
    /// save or a close cannot start mid-save.
    /// </summary>
    private bool _saving;
    /// <summary>
    /// Counter for bid switches; only the switch holding the newest number may clear the loading
    /// flag or show its error.
    /// </summary>
    private int _bidChange;
    /// <summary>
    /// Holds either a load error or a save error; when not null the content shows it in an error
    /// alert under the bid prices.
    /// </summary>
    private string? _saveError;

    /// <summary>The edit session, set once it has opened.</summary>
    private JobExtraEditSession? Session { get; set; }

    /// <summary>
    /// Every editable field binds through this, so edits made before the session opens land in
    /// _typed and later ones land in the session's draft.
    /// </summary>
    private JobExtraEditDraft Draft => Session?.Draft ?? _typed;

    /// <summary>Typed values, kept until the session opens.</summary>
    private JobExtraEditDraft _typed = new();

    /// <summary>
    /// True from dialog open until the prices of the job price's bid load, and
    /// again while a switched bid loads.
    /// </summary>
    private bool _loadingPrices = true;

    /// <summary>
    /// The number of bid price rows: the session's rows while it is open, the
    /// job price's own prices before.
    /// </summary>
    private int BidPriceCount => Session?.Rows.Count ?? Extra.Prices?.Count() ?? 0;

    /// <summary>
    /// Read once for the status select; Enum.GetValues returns the members sorted by underlying
    /// value, which sets the order of the menu items.
    /// </summary>
    private static readonly JobStatus[] Statuses = Enum.GetValues<JobStatus>();

    /// <summary>The dialog header: the job number, then the line number.</summary>
    private string DialogHeading => HeadingFor(Extra);

    /// <summary>
    /// The values the read-only fields show: the session's while it is open,
    /// the draft's or the job price's before it opens.
    /// </summary>
    private decimal ShownPrice => Session?.ShownPrice ?? Draft.Price;
    /// <summary>
    /// Price and FOB price are read-only here, so the session's shown values are the only way they
    /// change on screen.
    /// </summary>
    private decimal ShownFobPrice => Session?.ShownFobPrice ?? Draft.FobPrice;
    private bool ShownAccepted => Session?.ShownAccepted ?? Extra.Accepted;

    /// <summary>
    /// Passed to the prices grid as DraftChanged; an EventCallback created with this component as
    /// receiver re-renders the dialog after it runs, which refreshes the row count and the shown
    /// price, FOB price and accepted values even though the body is empty.
    /// </summary>
    private void OnDraftPricesChanged()
    {
    }

    /// <summary>
    /// Runs once when the dialog opens; a failed load leaves Session null, so Save stays disabled
    /// and Cancel closes without asking.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Fills the fields from the bound line straight away so the form is usable while the
        // session loads.
        _typed = JobExtraEditDraft.From(Extra);
        _loadingPrices = true;
        try
        {
            // The await lets the user type meanwhile; those edits go into _typed because Session
            // is still null.
            var session = await JobExtraEditSession.OpenAsync(Extra, Screen);
            // Passes the values typed during the load to the session before the session becomes
            // visible through Draft.
            session.KeepTypedFields(_typed);
            Session = session;
            // When the draft's bid number no longer matches the snapshot's, for instance after a
            // bid number was typed while the session opened, the matching prices are loaded before
            // the dialog settles.
            if (!string.Equals(session.Draft.BidNo, session.Snapshot.BidNo, StringComparison.Ordinal))
            {
                await session.ChangeBidNoAsync(session.Draft.BidNo);
            }
        }
        catch (Exception exception)
        {
            // The dialog stays open and shows the load error.
            Console.WriteLine("Job price load failed: " + exception.Message);
            // The dialog stays open showing this message; the session is left unset.
            _saveError = "Could not load bid prices.";
        }
        finally
        {
            // Cleared on success and failure alike, so the grid never stays in its loading state
            // after the first load.
            _loadingPrices = false;
        }

        // Applied after the load whatever its outcome, using a record copy of the current options;
        // it turns off Escape, backdrop click and the built-in close button, so the only exits are
        // this component's own close button, Cancel and Save.
        await MudDialog.SetOptionsAsync(MudDialog.Options with
        {
            MaxWidth = MaxWidth.ExtraExtraLarge,
            FullWidth = true,
            CloseOnEscapeKey = false,
            BackdropClick = false,
            CloseButton = false
        });
    }

    /// <summary>
    /// Trims both parts; for example jobno " 123 " and Number "4" give "123 4", a blank jobno gives
    /// just "4", and a null Number with jobno "123" gives "123 " with a trailing space.
    /// </summary>
    public static string HeadingFor(jobExtra extra)
    {
        var jobNo = extra.jobno?.Trim();
        var number = extra.Number?.Trim() ?? string.Empty;
        return string.IsNullOrEmpty(jobNo) ? number : $"{jobNo} {number}";
    }

    /// <summary>The edit dialog's options, shared by its opener screens.</summary>
    public static DialogOptions Options() => new()
    {
        CloseOnEscapeKey = false,
        MaxWidth = MaxWidth.ExtraExtraLarge,
        FullWidth = true,
        BackdropClick = false,
        CloseButton = false
    };

    /// <summary>
    /// Ignores the call unless a session exists and no bid prices are loading, the same rule that
    /// disables the Save button.
    /// </summary>
    private async Task SaveAsync()
    {
        if (Session is null || _loadingPrices)
        {
            return;
        }

        // Set before the await so the render during the save disables every button that could
        // close or save again.
        _saving = true;
        _saveError = null;
        try
        {
            await Session.SaveAsync();
            // Only reached when the session save completes; the Ok(true) result tells the opener
            // that a save happened.
            MudDialog.Close(DialogResult.Ok(true));
        }
        catch (Exception exception)
        {
            // The dialog stays open with its edits.
            Console.WriteLine("Job price save failed: " + exception.Message);
            // On failure the session and its draft are kept as they are, so the user can try Save
            // again.
            _saveError = "Could not save this job price. The job price was restored; your edits are still here.";
        }
        finally
        {
            // Reset even after Close so the flag never stays set if the dialog instance keeps
            // rendering.
            _saving = false;
        }
    }

    /// <summary>
    /// Shared by the header close button and the Cancel button.
    /// </summary>
    private async Task CancelAsync()
    {
        if (Session is null)
        {
            // No session means nothing was loaded into memory, so there is nothing to discard or
            // confirm.
            MudDialog.Cancel();
            return;
        }

        if (Session.IsDirty)
        {
            var discard = await DialogService.ShowMessageBoxAsync("Discard changes?", "Changes to this job price and its bid prices will be lost.", yesText: "Discard", cancelText: "Keep editing");
            // The message box result is nullable; only an explicit Discard answer proceeds, and
            // closing the box any other way counts as keep editing.
            if (discard != true)
            {
                return;
            }
        }

        // Discards the session's in-memory edits before the dialog closes with a cancel result.
        Session.Discard();
        MudDialog.Cancel();
    }

    /// <summary>
    /// Opens the bid through the screen using the bound line, not the bid number typed into the
    /// draft.
    /// </summary>
    private Task OpenBid() => Screen.OpenBid(Extra);

    /// <summary>Loads the given bid's prices into the session, unsaved.</summary>
    private async Task OnBidNoChanged(string? value)
    {
        // Before the session opens only the typed value is kept; the check after opening loads its
        // prices.
        if (Session is null)
        {
            _typed.BidNo = value ?? string.Empty;
            return;
        }

        // A null value is compared as empty, so clearing an already empty field, or retyping the
        // current bid number, starts no reload.
        if (string.Equals(value ?? string.Empty, Draft.BidNo, StringComparison.Ordinal))
        {
            return;
        }

        // Each switch claims a change number before the load starts, so a slow
        // load that finishes behind a quicker one does not touch the screen.
        var change = ++_bidChange;

        // Marks the prices as loading, which disables Save and greys the prices section, and
        // clears any earlier error so a stale message is not shown beside the new load.
        _loadingPrices = true;
        _saveError = null;
        try
        {
            // Every switch still runs its own load in the session; the change number only decides
            // which switch may update the loading flag and the error.
            await Session.ChangeBidNoAsync(value);
        }
        catch (Exception exception)
        {
            // The bid number stays; the latest switch shows the load error.
            Console.WriteLine("Bid price load failed: " + exception.Message);
            // Example: switches to bid A (change 1) and then bid B (change 2); if A fails after B
            // started, 1 is not 2, so A's error is not shown.
            if (change == _bidChange)
            {
                _saveError = $"Could not load the prices of bid {value}.";
            }
        }
        finally
        {
            // Only the newest switch ends the loading state, so an older load finishing first does
            // not enable Save while the newest one is still running.
            if (change == _bidChange)
            {
                _loadingPrices = false;
            }
        }
    }

    /// <summary>
    /// Before the session opens the status is only recorded; afterwards it goes through the session
    /// rather than being set on the draft directly.
    /// </summary>
    private void OnDraftStatusChanged(JobStatus? value)
    {
        if (Session is null)
        {
            _typed.Status = value;
            return;
        }
        Session.ChangeStatus(value);
    }

    // Detailer names come from the screen's list of user links.
    private Task<IEnumerable<UserLink>> SearchDetailers(string? text, CancellationToken _)
    {
        // A null list of user links gives no suggestions instead of failing.
        var items = Screen.UserLinks ?? Enumerable.Empty<UserLink>();
        if (!string.IsNullOrWhiteSpace(text))
        {
            // Matches the typed text anywhere in the display name or the email, ignoring case; a
            // link with a null name or email simply does not match on that field.
            items = items.Where(link => (link.DisplayName?.Contains(text, StringComparison.OrdinalIgnoreCase) ?? false)
                || (link.Email?.Contains(text, StringComparison.OrdinalIgnoreCase) ?? false));
        }

        // A blank query returns the first 15 links unfiltered; the cap of 15 matches the
        // autocomplete's MaxItems.
        return Task.FromResult(items.Take(15));
    }

    /// <summary>
    /// Each render fragment numbers its frames from 0; Blazor diffs by these fixed sequence
    /// numbers, so they must stay constant for each source position and rise through the method.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "Class", "je-edit-dialog");
        builder.AddComponentParameter(2, "ContentClass", "je-edit-body");
        builder.AddAttribute(3, "TitleContent", (RenderFragment)RenderTitle);
        builder.AddAttribute(4, "DialogContent", (RenderFragment)RenderContent);
        builder.AddAttribute(5, "DialogActions", (RenderFragment)RenderActions);
        builder.CloseComponent();
    }

    private void RenderTitle(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "je-edit-header");

        builder.OpenComponent<MudText>(2);
        builder.AddComponentParameter(3, "Typo", Typo.h6);
        builder.AddComponentParameter(4, "Class", "je-edit-title");
        // The heading is recomputed from the bound line on each render, not from the draft.
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(title => title.AddContent(0, DialogHeading)));
        builder.CloseComponent();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "je-edit-header-end");

        builder.OpenComponent<MudDatePicker>(8);
        builder.AddComponentParameter(9, "Date", Draft.DateCreated);
        // Date edits write to whichever draft is active, the typed one before the session opens
        // and the session's afterwards.
        builder.AddComponentParameter(10, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? date) => { Draft.DateCreated = date; }));
        builder.AddComponentParameter(11, "DateFormat", "M/d/yyyy");
        builder.AddComponentParameter(12, "Editable", true);
        builder.AddComponentParameter(13, "Margin", Margin.Dense);
        builder.AddComponentParameter(14, "Variant", Variant.Text);
        builder.AddComponentParameter(15, "Class", "je-edit-header-date je-date-picker");
        builder.AddComponentParameter(16, "aria-label", "Date");
        builder.CloseComponent();

        builder.OpenElement(17, "button");
        builder.AddAttribute(18, "type", "button");
        builder.AddAttribute(19, "class", "je-edit-close");
        builder.AddAttribute(20, "title", "Close");
        builder.AddAttribute(21, "aria-label", "Close");
        // Disabled during a save so the dialog cannot be cancelled while the save is running.
        builder.AddAttribute(22, "disabled", _saving);
        builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
        builder.OpenComponent<MudIcon>(24);
        builder.AddComponentParameter(25, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>");
        builder.AddComponentParameter(26, "Size", Size.Small);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "je-edit");

        // Price line
        builder.OpenElement(2, "section");
        builder.AddAttribute(3, "class", "je-edit-group");
        builder.AddMarkupContent(4, "<h3 class=\"je-edit-heading\">Price line</h3>");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "je-edit-fields");

        // The scope text is written straight into the active draft on each change.
        builder.OpenComponent<MudTextField<string>>(7);
        builder.AddComponentParameter(8, "Label", "Scope");
        builder.AddComponentParameter(9, "Lines", 2);
        builder.AddComponentParameter(10, "AutoGrow", "true");
        builder.AddComponentParameter(11, "Margin", Margin.Dense);
        builder.AddComponentParameter(12, "Variant", Variant.Text);
        builder.AddComponentParameter(13, "Class", "je-field-edit je-field-scope");
        builder.AddComponentParameter(14, "Value", Draft.Scope);
        builder.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string>(this, (string scope) => { Draft.Scope = scope; }));
        builder.CloseComponent();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "je-edit-row je-edit-row-price");

        builder.OpenComponent<MudNumericField<decimal>>(18);
        // Shown as currency in the current culture and read-only; the value comes from the session
        // once it is open.
        builder.AddComponentParameter(19, "Value", ShownPrice);
        builder.AddComponentParameter(20, "Label", "Price");
        builder.AddComponentParameter(21, "Format", "C2");
        builder.AddComponentParameter(22, "Culture", CultureInfo.CurrentCulture);
        builder.AddComponentParameter(23, "HideSpinButtons", true);
        builder.AddComponentParameter(24, "ReadOnly", true);
        builder.AddComponentParameter(25, "Margin", Margin.Dense);
        builder.AddComponentParameter(26, "Variant", Variant.Text);
        builder.AddComponentParameter(27, "Class", "je-field-readonly je-edit-money je-w-price");
        builder.CloseComponent();

        builder.OpenComponent<MudNumericField<decimal>>(28);
        builder.AddComponentParameter(29, "Value", ShownFobPrice);
        builder.AddComponentParameter(30, "Label", "FOB price");
        builder.AddComponentParameter(31, "Format", "C2");
        builder.AddComponentParameter(32, "Culture", CultureInfo.CurrentCulture);
        builder.AddComponentParameter(33, "HideSpinButtons", true);
        builder.AddComponentParameter(34, "ReadOnly", true);
        builder.AddComponentParameter(35, "Margin", Margin.Dense);
        builder.AddComponentParameter(36, "Variant", Variant.Text);
        builder.AddComponentParameter(37, "Class", "je-field-readonly je-edit-money je-w-fob");
        builder.CloseComponent();

        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "je-edit-accepted");
        builder.OpenComponent<MudCheckBox<bool>>(40);
        // Disabled, so acceptance can only be displayed here, not changed.
        builder.AddComponentParameter(41, "Value", ShownAccepted);
        builder.AddComponentParameter(42, "Disabled", true);
        builder.AddComponentParameter(43, "Label", "Accepted");
        builder.AddComponentParameter(44, "Dense", true);
        builder.AddComponentParameter(45, "Class", "je-accepted-check");
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Order and bid
        builder.OpenElement(46, "section");
        builder.AddAttribute(47, "class", "je-edit-group");
        builder.AddMarkupContent(48, "<h3 class=\"je-edit-heading\">Order and bid</h3>");
        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "je-edit-fields");
        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "je-edit-row je-edit-row-order");

        builder.OpenComponent<MudTextField<string>>(53);
        // Read-only; the customer order number is shown from the draft but never edited in this
        // dialog.
        builder.AddComponentParameter(54, "Value", Draft.CustomerOrderNumber);
        builder.AddComponentParameter(55, "Label", "Customer order #");
        builder.AddComponentParameter(56, "ReadOnly", true);
        builder.AddComponentParameter(57, "Margin", Margin.Dense);
        builder.AddComponentParameter(58, "Variant", Variant.Text);
        builder.AddComponentParameter(59, "Class", "je-field-readonly je-w-order");
        builder.CloseComponent();

        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "je-edit-bid-inline je-w-bid");

        builder.OpenComponent<MudTextField<string>>(62);
        builder.AddComponentParameter(63, "Value", Draft.BidNo);
        // Each change of the bid number field calls OnBidNoChanged, which may start a price
        // reload.
        builder.AddComponentParameter(64, "ValueChanged", EventCallback.Factory.Create<string>(this, OnBidNoChanged));
        builder.AddComponentParameter(65, "Label", "Bid #");
        builder.AddComponentParameter(66, "Margin", Margin.Dense);
        builder.AddComponentParameter(67, "Variant", Variant.Text);
        builder.AddComponentParameter(68, "Class", "je-field-edit je-edit-bid-field");
        builder.CloseComponent();

        builder.OpenElement(69, "button");
        builder.AddAttribute(70, "type", "button");
        builder.AddAttribute(71, "class", "je-pencil je-pencil-inline");
        builder.AddAttribute(72, "title", "Open bid");
        builder.AddAttribute(73, "aria-label", "Open bid");
        // The open-bid button is disabled while the draft's bid number is blank, even though it
        // opens the bid from the bound line.
        builder.AddAttribute(74, "disabled", string.IsNullOrWhiteSpace(Draft.BidNo));
        builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenBid));
        builder.OpenComponent<MudIcon>(76);
        builder.AddComponentParameter(77, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>");
        builder.AddComponentParameter(78, "Size", Size.Small);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenComponent<MudAutocomplete<UserLink>>(79);
        builder.AddComponentParameter(80, "Value", Draft.DetailerLink);
        // The chosen link is applied to the draft through ApplyDetailer rather than stored in one
        // field.
        builder.AddComponentParameter(81, "ValueChanged", EventCallback.Factory.Create<UserLink>(this, (UserLink detailer) => { Draft.ApplyDetailer(detailer); }));
        builder.AddComponentParameter(82, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<UserLink>>>(SearchDetailers));
        builder.AddComponentParameter(83, "ToStringFunc", new Func<UserLink, string>(user => user?.DisplayName ?? string.Empty));
        builder.AddComponentParameter(84, "Label", "Detailer");
        builder.AddComponentParameter(85, "Adornment", Adornment.None);
        builder.AddComponentParameter(86, "ShowProgressIndicator", false);
        builder.AddComponentParameter(87, "Immediate", true);
        // With coercion off, typed text that matches no link neither replaces the chosen detailer
        // nor is reset to its name.
        builder.AddComponentParameter(88, "CoerceText", false);
        builder.AddComponentParameter(89, "CoerceValue", false);
        builder.AddComponentParameter(90, "MaxItems", (int?)15);
        builder.AddComponentParameter(91, "Variant", Variant.Text);
        builder.AddComponentParameter(92, "Margin", Margin.Dense);
        builder.AddComponentParameter(93, "Class", "je-field-edit je-field-detailer");
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Progress
        builder.OpenElement(94, "section");
        builder.AddAttribute(95, "class", "je-edit-group");
        builder.AddMarkupContent(96, "<h3 class=\"je-edit-heading\">Progress</h3>");
        builder.OpenElement(97, "div");
        builder.AddAttribute(98, "class", "je-edit-fields");
        builder.OpenElement(99, "div");
        builder.AddAttribute(100, "class", "je-edit-row je-edit-row-progress");

        builder.OpenComponent<MudSelect<JobStatus?>>(101);
        builder.AddComponentParameter(102, "Class", "je-field-edit je-field-select je-field-status");
        builder.AddComponentParameter(103, "Value", Draft.Status);
        builder.AddComponentParameter(104, "ValueChanged", EventCallback.Factory.Create<JobStatus?>(this, OnDraftStatusChanged));
        builder.AddComponentParameter(105, "Label", "Status");
        builder.AddComponentParameter(106, "Dense", true);
        builder.AddComponentParameter(107, "Margin", Margin.Dense);
        builder.AddComponentParameter(108, "Variant", Variant.Text);
        // Lists every status value and no empty item, so a null status can be shown but not picked
        // from the menu.
        builder.AddAttribute(109, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var status in Statuses)
            {
                items.OpenComponent<MudSelectItem<JobStatus?>>(0);
                items.AddComponentParameter(1, "Value", (JobStatus?)status);
                // Item labels come from EnumEX.Display rather than the raw member names.
                items.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, EnumEX.Display(status))));
                items.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudNumericField<decimal>>(110);
        // The field shows a percentage while the draft stores a fraction; each typed value is
        // converted with PercentToFraction before it is stored.
        builder.AddComponentParameter(111, "Value", Draft.PercentCompleteDisplay);
        builder.AddComponentParameter(112, "ValueChanged", EventCallback.Factory.Create<decimal>(this, (decimal percent) => { Draft.PercentCompleteFraction = JobExtrasFormat.PercentToFraction(percent); }));
        builder.AddComponentParameter(113, "Label", "% complete");
        builder.AddComponentParameter(114, "Format", "0.0");
        builder.AddComponentParameter(115, "Adornment", Adornment.End);
        builder.AddComponentParameter(116, "AdornmentText", "%");
        builder.AddComponentParameter(117, "HideSpinButtons", true);
        builder.AddComponentParameter(118, "Min", 0m);
        // The field limits typed values to the range 0 to 100 before they reach the draft.
        builder.AddComponentParameter(119, "Max", 100m);
        builder.AddComponentParameter(120, "Margin", Margin.Dense);
        builder.AddComponentParameter(121, "Variant", Variant.Text);
        builder.AddComponentParameter(122, "Class", "je-field-edit je-percent-field je-w-pct");
        // Keying the field on the status makes Blazor rebuild it whenever the status changes, so
        // it drops any text it held and reads its value from the draft afresh.
        builder.SetKey(Draft.Status);
        builder.CloseComponent();

        builder.OpenComponent<MudNumericField<decimal>>(123);
        builder.AddComponentParameter(124, "Value", Draft.RetentionDisplay);
        // Retention works like percent complete: a percentage is shown and a fraction of it is
        // stored.
        builder.AddComponentParameter(125, "ValueChanged", EventCallback.Factory.Create<decimal>(this, (decimal percent) => { Draft.RetentionFraction = JobExtrasFormat.PercentToFraction(percent); }));
        builder.AddComponentParameter(126, "Label", "% retention");
        builder.AddComponentParameter(127, "Format", "0.0");
        builder.AddComponentParameter(128, "Adornment", Adornment.End);
        builder.AddComponentParameter(129, "AdornmentText", "%");
        builder.AddComponentParameter(130, "HideSpinButtons", true);
        builder.AddComponentParameter(131, "Min", 0m);
        builder.AddComponentParameter(132, "Max", 100m);
        builder.AddComponentParameter(133, "Margin", Margin.Dense);
        builder.AddComponentParameter(134, "Variant", Variant.Text);
        builder.AddComponentParameter(135, "Class", "je-field-edit je-percent-field je-w-pct");
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(136);
        // Taken from the bound line, not the draft, so edits in this dialog do not change the
        // figure shown.
        builder.AddComponentParameter(137, "Value", JobExtrasFormat.Money(Extra.SOVDifference));
        builder.AddComponentParameter(138, "Label", "SOV difference");
        builder.AddComponentParameter(139, "ReadOnly", true);
        builder.AddComponentParameter(140, "Margin", Margin.Dense);
        builder.AddComponentParameter(141, "Variant", Variant.Text);
        builder.AddComponentParameter(142, "Class", "je-field-readonly je-edit-money je-w-sov");
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Bid prices
        builder.OpenElement(143, "section");
        // The loading class and aria-busy both follow _loadingPrices, so the section looks and
        // reports busy during the first load and any bid switch.
        builder.AddAttribute(144, "class", "je-edit-group je-edit-group-prices " + (_loadingPrices ? "je-prices-loading" : null));
        builder.AddAttribute(145, "aria-busy", _loadingPrices);
        builder.OpenElement(146, "div");
        builder.AddAttribute(147, "class", "je-edit-heading-row");
        builder.AddMarkupContent(148, "<h3 class=\"je-edit-heading\">Bid prices</h3>");
        builder.OpenElement(149, "span");
        builder.AddAttribute(150, "class", "je-edit-count");
        builder.AddAttribute(151, "aria-label", $"{BidPriceCount} bid prices");
        // Counts the session's rows once it is open, otherwise the bound line's own prices, and 0
        // if it has none.
        builder.AddContent(152, BidPriceCount);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<JobExtraPricesGrid>(153);
        builder.AddComponentParameter(154, "Extra", Extra);
        builder.AddComponentParameter(155, "Screen", Screen);
        builder.AddComponentParameter(156, "DialogLayout", true);
        // The grid receives a null session until the load succeeds, together with the loading
        // flag.
        builder.AddComponentParameter(157, "Session", Session);
        builder.AddComponentParameter(158, "Loading", _loadingPrices);
        builder.AddComponentParameter(159, "DraftChanged", EventCallback.Factory.Create(this, OnDraftPricesChanged));
        builder.CloseComponent();
        builder.CloseElement();

        // Load and save failures share this single alert; a later successful load or a new save
        // clears it first.
        if (_saveError != null)
        {
            builder.OpenComponent<MudAlert>(160);
            builder.AddComponentParameter(161, "Severity", Severity.Error);
            builder.AddComponentParameter(162, "Dense", true);
            builder.AddComponentParameter(163, "Variant", Variant.Text);
            builder.AddComponentParameter(164, "Class", "je-edit-error");
            builder.AddAttribute(165, "ChildContent", (RenderFragment)(alert => alert.AddContent(0, _saveError)));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private void RenderActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Class", "je-edit-cancel");
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
        // Cancel stays usable while prices load, so a slow or failed load can still be left.
        builder.AddComponentParameter(3, "Disabled", _saving);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Cancel")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(5);
        builder.AddComponentParameter(6, "Class", "je-edit-save");
        builder.AddComponentParameter(7, "Color", Color.Primary);
        builder.AddComponentParameter(8, "Variant", Variant.Filled);
        builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        // Mirrors the guard in SaveAsync: no saving during a save, during any price load, or
        // without an open session.
        builder.AddComponentParameter(10, "Disabled", _saving || _loadingPrices || Session == null);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Save")));
        builder.CloseComponent();
    }
}
