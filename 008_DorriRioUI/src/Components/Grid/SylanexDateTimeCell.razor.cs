using System;
using System.Globalization;
using System.Threading.Tasks;
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Dorririo.UI.Tasks;
using DueCommit = Dorririo.UI.Tasks.TaskDueTime.DueCommit;

// The interactive stamp cell: a typeable date (M/d/yyyy, blank clears) + editable time
// (h:mm tt), each with its own dropdown picker, committed once focus leaves the cell.
namespace Dorririo.UI.Components.Grid;

/// <summary>
/// Grid cell editing a nullable stamp as two typed fields, date and an optional time, each with its
/// own dropdown picker. The value commits only once focus has really left the cell, or on tab when
/// SingleTab is set.
/// </summary>
public class SylanexDateTimeCell : SylanexCellEditor<DateTime?>, IAsyncDisposable
{
    const string DateIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M19,4h-1V2h-2v2H8V2H6v2H5C3.89,4,3.01,4.9,3.01,6L3,20c0,1.1,0.89,2,2,2h14c1.1,0,2-0.9,2-2V6C21,4.9,20.1,4,19,4z M19,20 H5V10h14V20z M9,14H7v-2h2V14z M13,14h-2v-2h2V14z M17,14h-2v-2h2V14z M9,18H7v-2h2V18z M13,18h-2v-2h2V18z M17,18h-2v-2h2V18z\"/></g>";
    const string TimeIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M11.99 2C6.47 2 2 6.48 2 12s4.47 10 9.99 10C17.52 22 22 17.52 22 12S17.52 2 11.99 2zM12 20c-4.42 0-8-3.58-8-8s3.58-8 8-8 8 3.58 8 8-3.58 8-8 8z\"/><path d=\"M12.5 7H11v6l5.25 3.15.75-1.23-4.5-2.67z\"/>";

    DotNetObjectReference<SylanexDateTimeCell>? _tabReference;
    bool _tabbing;
    bool _tabBound;

    ElementReference _root;
    MudDatePicker? _datePicker;
    MudTimePicker? _timePicker;
    SylanexZonePicker? _zonePicker;
    SylanexGridInterop? _interop;

    bool _formatted;
    DateTime? _pickerDate;
    TimeSpan? _pickerTime;
    int _generation;
    bool _disposed;
    DateTime _holdLeaveUntil;

    public SylanexDateTimeCell()
    {
        // Parsing and formatting below always use M/d/yyyy and h:mm tt, so the base editor is
        // pinned to the invariant culture to match.
        Culture = CultureInfo.InvariantCulture;
    }

    [Inject] IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// The viewer's zone when the row being edited carries its own clock; <c>null</c> everywhere
    /// a bare wall belongs to nobody.
    /// </summary>
    [Parameter] public TimeZoneInfo? ClockZone { get; set; }

    /// <summary>Which zone the typed wall is stated in; <c>null</c> = the viewer's own zone.</summary>
    TimeZoneInfo? _typedZone;

    /// <summary>The zone the typed fields are stated in.</summary>
    TimeZoneInfo? TypedZone => ClockZone is not null ? _typedZone ?? ClockZone : null;

    /// <summary>
    /// The wall the clock reads at the typed zone. Identity whenever no zone was picked or the
    /// row has no clock.
    /// </summary>
    DateTime? InTypedZone(DateTime? clockWall) =>
        clockWall is { } c && ClockZone is not null && _typedZone is not null
            ? DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(TaskDueClock.WallToUtc(c, ClockZone), _typedZone), c.Kind)
            : clockWall;

    /// <summary>The typed wall re-placed in the clock's zone; identity unless a zone was picked.</summary>
    DateTime FromTypedZone(DateTime typedWall) =>
        ClockZone is null || _typedZone is null
            ? typedWall
            : DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(TaskDueClock.WallToUtc(typedWall, _typedZone), ClockZone), typedWall.Kind);

    [Parameter] public bool ShowTime { get; set; } = true;

    /// <summary>
    /// Whether a value counts as carrying a time. Null: a non-midnight time of day is the only test.
    /// </summary>
    [Parameter] public Func<DateTime?, bool>? TimeIsSet { get; set; }

    /// <summary>
    /// When set, commits are published here together with the pending time flag instead of the
    /// base editor's publishing.
    /// </summary>
    [Parameter] public EventCallback<DueCommit> DueCommitted { get; set; }

    /// <summary>
    /// Fallback date shown the first time the cell is formatted with nothing committed.
    /// </summary>
    [Parameter] public DateTime? DefaultDate { get; set; }

    /// <summary>
    /// True for the due-time field: a blank time is a valid commit, committed as TimeSpan.Zero.
    /// </summary>
    [Parameter] public bool OptionalTime { get; set; }

    /// <summary>
    /// True when the host handles tabbing out of the cell: the cell binds a tab handler that closes
    /// any open dropdown and commits before moving on.
    /// </summary>
    [Parameter] public bool SingleTab { get; set; }

    /// <summary>Earliest allowed date; null leaves the range open.</summary>
    [Parameter] public DateTime? MinDate { get; set; }

    /// <summary>Latest allowed date; null leaves the range open.</summary>
    [Parameter] public DateTime? MaxDate { get; set; }

    /// <summary>
    /// What the field says when a date is out of bounds. Null: a generic message.
    /// </summary>
    [Parameter] public string? OutsideRangeMessage { get; set; }

    string _dateText = "";
    string _timeText = "";
    // The field the open picker returns focus to.
    string _returnField = "date";
    string _committedTimeText = "";

    (string Date, string Time, bool TimeChanged) _rejected;

    /// <summary>
    /// Snapshots both fields and the time-changed flag so a rejected commit can put back exactly
    /// what the user typed.
    /// </summary>
    protected override void CaptureRejected() => _rejected = (_dateText, _timeText, _timeChanged);

    protected override void RestoreRejected()
    {
        (_dateText, _timeText, _timeChanged) = _rejected;
        // _committedTimeText stays as-is — the commit failed, so the stored value still stands.
    }

    protected override string FormatValue(DateTime? value)
    {
        // With no TimeIsSet predicate, an exact-midnight value counts as date-only. For example,
        // 3/4/2025 00:00 shows no time in an OptionalTime field.
        var timeSet = TimeIsSet is not null ? TimeIsSet(value) : value is { TimeOfDay.Ticks: not 0 };
        // Only a value that carries a time is shifted into the typed zone. A date-only value keeps
        // its calendar day untouched.
        value = timeSet ? InTypedZone(value) : value;
        // DefaultDate fills in only on the very first format. After that, a null value stays
        // blank, so clearing the date is not undone by the default.
        var d = value ?? (_formatted ? null : DefaultDate);
        _formatted = true;
        _dateText = d?.ToString("M/d/yyyy", CultureInfo.InvariantCulture) ?? "";
        // An optional time that was never given shows as empty text rather than "12:00 AM".
        _timeText = OptionalTime && !timeSet ? "" : value?.ToString("h:mm tt", CultureInfo.InvariantCulture) ?? "";
        // The baseline TimeInput compares against. Typing back the same text counts as unchanged.
        _committedTimeText = _timeText;
        _timeChanged = false;
        _pickerDate = d?.Date;
        // A blank optional time leaves the time picker empty instead of showing midnight.
        _pickerTime = OptionalTime && !timeSet ? null : value?.TimeOfDay;
        return _dateText;
    }

    /// <summary>
    /// Free text. The date must parse; a blank date clears the value. The time comes from the
    /// time field when it was edited, otherwise from the committed value.
    /// </summary>
    protected override bool TryParse(string text, out DateTime? value, out string? error)
    {
        value = null;

        // A blank date clears the value only when the time cannot matter: it is optional, hidden
        // or also blank. A blank date with a required typed time falls through and fails as an
        // invalid date.
        if (string.IsNullOrWhiteSpace(_dateText) && (OptionalTime || !ShowTime || string.IsNullOrWhiteSpace(_timeText)))
        {
            error = null;
            NoteFlag(null);
            return true; // blank clears
        }

        if (!SylanexStampParsing.TryParseDate(_dateText, out var d))
        {
            error = "Invalid date";
            return false;
        }

        // Only the calendar days are compared, so a time on MinDate or MaxDate still passes.
        if (MinDate is { } min && d.Date < min.Date || MaxDate is { } max && d.Date > max.Date)
        {
            error = OutsideRangeMessage ?? "Date is outside the allowed range";
            return false;
        }

        if (!TryResolveTime(out var time, out error)) return false;

        // Keeps the Kind of the stored value so a commit does not change how callers read it.
        // Unspecified is used when nothing is stored.
        var next = DateTime.SpecifyKind(d.Date.Add(time), Value?.Kind ?? DateTimeKind.Unspecified);
        // A blank optional time stands for a midnight placeholder, not a wall clock reading, so it
        // is not re-placed from the typed zone.
        value = !OptionalTime || !string.IsNullOrWhiteSpace(_timeText) ? FromTypedZone(next) : next;
        error = null;
        NoteFlag(value);
        return true;
    }

    /// <summary>
    /// Whether the pending commit states a time: false for a cleared value or a blank optional
    /// time, true for any other edited time, null while the time field is untouched.
    /// </summary>
    bool? _pendingFlag;

    void NoteFlag(DateTime? next)
    {
        bool? flag;
        if (next is null)
            flag = false;
        else if (_timeChanged)
            flag = !(OptionalTime && string.IsNullOrWhiteSpace(_timeText));
        else
            flag = null;
        _pendingFlag = flag;

        // Forces a publish even when the DateTime is unchanged if the new time flag disagrees with
        // what TimeIsSet reads from the value. Adding or removing a time at exactly midnight would
        // otherwise be lost.
        PublishEvenWhenEqual(TimeIsSet is not null && _pendingFlag is { } pending && TimeIsSet(next) != pending);
    }

    // True once the time field differs from the committed text.
    bool _timeChanged;

    protected override Task PublishAsync(DateTime? next) =>
        DueCommitted.HasDelegate ? DueCommitted.InvokeAsync(new DueCommit(next, _pendingFlag)) : base.PublishAsync(next);

    bool TryResolveTime(out TimeSpan time, out string? error)
    {
        // An edited time field wins. Otherwise the time comes from the committed value further
        // down.
        if (ShowTime && _timeChanged)
        {
            if (OptionalTime && string.IsNullOrWhiteSpace(_timeText))
            {
                time = TimeSpan.Zero; // blank = Zero in an OptionalTime field — the convention, not a failed parse
                error = null;
                return true;
            }

            if (!SylanexStampParsing.TryParseTime(_timeText, out time))
            {
                error = "Invalid time";
                return false;
            }

            error = null;
            return true;
        }

        // Untouched time: reuse the stored time of day, read in the typed zone so that re-placing
        // it in TryParse round-trips. A blank optional time is read raw because it was never
        // zone-shifted.
        time = (OptionalTime && string.IsNullOrWhiteSpace(_timeText) ? Value : InTypedZone(Value))?.TimeOfDay ?? TimeSpan.Zero;
        error = null;
        return true;
    }

    /// <summary>
    /// The instant the typed fields describe, in the typed zone; null when the row has no clock
    /// or the time field is blank.
    /// </summary>
    DateTime? TypedWall
    {
        get
        {
            // No zone chooser without a row clock or a typed time, since a date alone names no
            // instant.
            if (ClockZone is null || string.IsNullOrWhiteSpace(_timeText)) return null;
            var viewed = InTypedZone(Value);
            // Falls back to the stored value piece by piece, so a half-typed or invalid field
            // still yields a wall for the zone label.
            var d = SylanexStampParsing.TryParseDate(_dateText, out var pd) ? pd.Date : viewed?.Date;
            TimeSpan? tod = SylanexStampParsing.TryParseTime(_timeText, out var t) ? t : viewed?.TimeOfDay;
            return d is { } dd && tod is { } tt ? dd.Add(tt) : null;
        }
    }

    /// <summary>
    /// The cell's zone pick: the wall stays put, only its zone changes.
    /// </summary>
    async Task PickZone(TimeZoneInfo zone)
    {
        if (ReadOnly || ClockZone is null) return;

        // Storing the clock's own zone as null keeps InTypedZone and FromTypedZone as identity in
        // that case.
        _typedZone = TaskDueZone.SameZone(zone, ClockZone) ? null : zone; // the clock's own zone is stored as null
        // A zone change counts as a time edit, so the next parse re-places the wall from the new
        // zone even when the text is the same.
        _timeChanged = true;
        InputText(_dateText);

        // Commits straight away only when both Session and Error are null. Otherwise the change
        // waits in the draft.
        if (Session is null && Error is null)
            await CommitDraft();
    }

    void DateInput(string value)
    {
        _dateText = value;
        InputText(value);
    }

    void TimeInput(string value)
    {
        _timeText = value;
        _timeChanged = !string.Equals(value, _committedTimeText, StringComparison.Ordinal);
        InputText(value);
    }

    async Task OpenDatePicker()
    {
        if (ReadOnly) return;

        // Bumping the generation makes any ScheduleLeaveCheck already waiting return without
        // committing.
        _generation++; // abandons any pending leave check
        _returnField = "date"; // OnPickerClosed returns focus to THIS field
        // The blur caused by opening the dropdown must not commit. Leave checks landing inside
        // this 400 ms window are ignored.
        _holdLeaveUntil = DateTime.UtcNow.AddMilliseconds(400);
        if (_datePicker is not null)
            await _datePicker.OpenAsync();
    }

    async Task OpenTimePicker()
    {
        if (ReadOnly) return;

        _generation++;
        _returnField = "time";
        _holdLeaveUntil = DateTime.UtcNow.AddMilliseconds(400);
        if (_timePicker is not null)
            await _timePicker.OpenAsync();
    }

    Task OnPickedDate(DateTime? date)
    {
        if (date is { } picked)
        {
            _pickerDate = date;
            DateInput(picked.ToString("M/d/yyyy", CultureInfo.InvariantCulture));
        }

        return Task.CompletedTask;
    }

    Task OnPickedTime(TimeSpan? time)
    {
        if (time is { } picked)
        {
            _pickerTime = time;
            // Today serves only to format the TimeSpan as h:mm tt. Its date part is thrown away.
            TimeInput(DateTime.Today.Add(picked).ToString("h:mm tt", CultureInfo.InvariantCulture));
        }
        else if (OptionalTime)
        {
            _pickerTime = null;
            TimeInput("");
        }

        return Task.CompletedTask;
    }

    async Task OnPickerClosed()
    {
        // While tabbing, closing the pickers must not pull focus back into the cell, because the
        // tab is moving it on.
        if (_tabbing) return;

        // Refocusing the field fires blur and focus events again. A new generation and hold window
        // keep those from committing.
        _generation++;
        _holdLeaveUntil = DateTime.UtcNow.AddMilliseconds(400);
        _interop ??= new SylanexGridInterop(JS);
        await _interop.FocusAsync(_root, _returnField);
    }

    /// <summary>
    /// Commits once focus has really left the cell: a short wait, then nothing happens if a newer
    /// leave check or picker action took over or focus is still inside.
    /// </summary>
    async Task ScheduleLeaveCheck(FocusEventArgs args)
    {
        // Each blur takes a new generation. Only the latest check, with no picker action after it,
        // may commit.
        var generation = ++_generation;
        // Gives focus time to settle on its next element, such as a picker or the other field,
        // before asking whether it left the cell.
        await Task.Delay(80);
        // Also stops after disposal, because the delay can outlive the component.
        if (_disposed || generation != _generation || DateTime.UtcNow < _holdLeaveUntil) return;

        _interop ??= new SylanexGridInterop(JS);
        if (await _interop.FocusInsideAsync(_root)) return;

        await Commit();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        // The tab handler is bound once, and only when the host delegates tabbing and the cell is
        // editable.
        if (firstRender && SingleTab && !ReadOnly)
        {
            _interop ??= new SylanexGridInterop(JS);
            _tabReference = DotNetObjectReference.Create(this);
            await _interop.BindSelectTabAsync(_root, _tabReference);
            _tabBound = true;
        }
    }

    [JSInvokable]
    public async Task TabFromCaptureAsync(bool backwards)
    {
        if (_tabbing) return;

        _tabbing = true;
        try
        {
            // Dropdowns close without submitting, so a half-moved picker does not overwrite the
            // typed text before the commit.
            if (_datePicker is not null)
                await _datePicker.CloseAsync(false);
            if (_timePicker is not null)
                await _timePicker.CloseAsync(false);
            _zonePicker?.Close();

            _interop ??= new SylanexGridInterop(JS);
            // Created here too in case the handler was invoked without the first-render bind
            // having run.
            _tabReference ??= DotNetObjectReference.Create(this);
            await _interop.CommitDropdownTabAsync(_root, backwards, _tabReference);
        }
        finally
        {
            _tabbing = false;
        }
    }

    [JSInvokable]
    public Task CommitTabAsync() => Commit();

    public Task<bool> CommitForSaveAsync() => CommitDraft();

    public Task CommitFromRowAsync() => Commit();

    public override async ValueTask DisposeAsync()
    {
        // Set before any await so leave checks still waiting in their delay exit instead of
        // committing into a disposed cell.
        _disposed = true;
        _generation++;
        await base.DisposeAsync();

        // Unbind before releasing the reference that the script-side handler holds.
        if (_tabBound && _interop is not null)
            await _interop.UnbindSelectTabAsync(_root);

        _tabReference?.Dispose();

        if (_interop is not null)
            await _interop.DisposeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sylanex-cell sylanex-stamp");
        builder.AddAttribute(2, "data-sylanex-cell");
        // A change event bubbling from either field goes through FocusedCommit on the wrapper.
        builder.AddAttribute(3, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, FocusedCommit));
        // A null value makes Blazor omit the attribute, so the marker appears only on SingleTab
        // cells.
        builder.AddAttribute(4, "data-sylanex-commit-tab", SingleTab ? "true" : null);
        // The root is what focus checks, refocusing and tab binding look inside.
        builder.AddElementReferenceCapture(5, element => _root = element);

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "sylanex-stamp-row");
        builder.AddAttribute(8, "data-sylanex-date");

        builder.OpenComponent<MudTextField<string>>(9);
        builder.AddComponentParameter(10, "Value", _dateText);
        builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, DateInput));
        builder.AddComponentParameter(12, "Immediate", true);
        // Both fields and the zone picker share one leave check, so moving between them does not
        // commit while focus stays in the cell.
        builder.AddComponentParameter(13, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, ScheduleLeaveCheck));
        builder.AddComponentParameter(14, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyDown));
        builder.AddComponentParameter(15, "ReadOnly", ReadOnly);
        builder.AddComponentParameter(16, "Error", Error is not null);
        builder.AddComponentParameter(17, "aria-label", Label);
        builder.AddComponentParameter(18, "Variant", Variant.Text);
        builder.AddComponentParameter(19, "Margin", Margin.Dense);
        builder.AddComponentParameter(20, "Adornment", Adornment.End);
        builder.AddComponentParameter(21, "AdornmentIcon", DateIcon);
        builder.AddComponentParameter(22, "IconSize", Size.Small);
        builder.AddComponentParameter(23, "AdornmentAriaLabel", "Pick date");
        builder.AddComponentParameter(24, "OnAdornmentClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenDatePicker));
        builder.CloseComponent();

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "sylanex-stamp-picker");
        builder.OpenComponent<MudDatePicker>(28);
        builder.AddComponentParameter(29, "Date", _pickerDate);
        builder.AddComponentParameter(30, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, OnPickedDate));
        builder.AddComponentParameter(31, "PickerClosed", EventCallback.Factory.Create(this, OnPickerClosed));
        // Must match the M/d/yyyy that TryParse and FormatValue use.
        builder.AddComponentParameter(32, "DateFormat", "M/d/yyyy");
        builder.AddComponentParameter(33, "Culture", CultureInfo.InvariantCulture);
        builder.AddComponentParameter(34, "MinDate", MinDate);
        builder.AddComponentParameter(35, "MaxDate", MaxDate);
        builder.AddComponentParameter(36, "PickerVariant", PickerVariant.Inline);
        builder.AddComponentParameter(37, "ToolbarClass", "sylanex-picker-content-toolbar");
        builder.AddComponentParameter(38, "RelativeWidth", DropdownWidth.Ignore);
        builder.AddComponentReferenceCapture(39, picker => _datePicker = (MudDatePicker)picker);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        if (ShowTime)
        {
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "sylanex-stamp-row");
            builder.AddAttribute(42, "data-sylanex-time");

            builder.OpenComponent<MudTextField<string>>(43);
            builder.AddComponentParameter(44, "Value", _timeText);
            builder.AddComponentParameter(45, "ValueChanged", EventCallback.Factory.Create<string>(this, TimeInput));
            builder.AddComponentParameter(46, "Immediate", true);
            builder.AddComponentParameter(47, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, ScheduleLeaveCheck));
            builder.AddComponentParameter(48, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyDown));
            builder.AddComponentParameter(49, "ReadOnly", ReadOnly);
            builder.AddComponentParameter(50, "Error", Error is not null);
            builder.AddComponentParameter(51, "aria-label", "Time");
            builder.AddComponentParameter(52, "Placeholder", OptionalTime ? "Add time" : null);
            builder.AddComponentParameter(53, "Variant", Variant.Text);
            builder.AddComponentParameter(54, "Margin", Margin.Dense);
            builder.AddComponentParameter(55, "Adornment", Adornment.End);
            builder.AddComponentParameter(56, "AdornmentIcon", TimeIcon);
            builder.AddComponentParameter(57, "IconSize", Size.Small);
            builder.AddComponentParameter(58, "AdornmentAriaLabel", "Pick time");
            builder.AddComponentParameter(59, "OnAdornmentClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenTimePicker));
            builder.CloseComponent();

            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "sylanex-stamp-picker");
            builder.OpenComponent<MudTimePicker>(63);
            builder.AddComponentParameter(64, "Time", _pickerTime);
            builder.AddComponentParameter(65, "TimeChanged", EventCallback.Factory.Create<TimeSpan?>(this, OnPickedTime));
            builder.AddComponentParameter(66, "PickerClosed", EventCallback.Factory.Create(this, OnPickerClosed));
            builder.AddComponentParameter(67, "PickerVariant", PickerVariant.Inline);
            builder.AddComponentParameter(68, "ToolbarClass", "sylanex-picker-content-toolbar");
            builder.AddComponentParameter(69, "RelativeWidth", DropdownWidth.Ignore);
            builder.AddComponentParameter(70, "AmPm", true);
            builder.AddComponentParameter(71, "Clearable", OptionalTime);
            builder.AddComponentReferenceCapture(72, picker => _timePicker = (MudTimePicker)picker);
            builder.CloseComponent();
            builder.CloseElement();

            // The zone chooser shows only for rows with a clock and a wall that can be formed from
            // the typed fields.
            if (ClockZone is { } viewerZone && TypedWall is { } wall)
            {
                builder.OpenComponent<SylanexZonePicker>(73);
                builder.AddComponentParameter(74, "Label", TaskDueZone.ForWall(wall, true, TypedZone));
                builder.AddComponentParameter(75, "Wall", wall);
                builder.AddComponentParameter(76, "Zone", TypedZone);
                builder.AddComponentParameter(77, "ViewerZone", viewerZone);
                builder.AddComponentParameter(78, "ZoneChanged", EventCallback.Factory.Create<TimeZoneInfo>(this, PickZone));
                builder.AddComponentParameter(79, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, ScheduleLeaveCheck));
                builder.AddComponentParameter(80, "Disabled", ReadOnly);
                builder.AddComponentParameter(81, "HostHandlesTab", SingleTab);
                builder.AddComponentReferenceCapture(82, picker => _zonePicker = (SylanexZonePicker)picker);
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        if (Error is not null)
        {
            builder.OpenElement(83, "span");
            builder.AddAttribute(84, "id", ErrorId);
            builder.AddAttribute(85, "class", "sylanex-cell-error");
            builder.AddAttribute(86, "role", "alert");
            builder.AddContent(87, Error);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
