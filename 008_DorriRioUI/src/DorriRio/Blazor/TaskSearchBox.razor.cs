/*
 * Turns one text box into a structured task query by writing typed text, picked options and picked
 * date ranges into the view model's parameters, then running the search. Typed input may carry a
 * field prefix that switches the active field. Arrow keys and Enter drive a dropdown that lists
 * either the field choices or value suggestions for the current field. Commit stores the trimmed
 * text on the matching parameter, resets to Description and searches once. Focus and range-picker
 * requests are set as flags and carried out after render, and a short quiet window stops that
 * focus from reopening the dropdown.
 */
using Cards.Services;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

using MudBlazor;

using DorriRio.Blazor;

using Dorririo.UI.Components;
using Dorririo.UI.Tasks;

using Calteto.Blazor;

using static DorriRio.Blazor.TaskSearchBox.FieldKey;

using DateRange = Cards.Documents.DateRange;

namespace DorriRio.Blazor;

public partial class TaskSearchBox {
    public enum FieldKey {
        Description, AssignedTo, Glue, DueDate, CompletedOn, CreatedDate, CreatedBy, Bucket, ActiveDays, Active
    }

    /// <summary>
    /// Fields lists the field choices; Suggest lists values for the current field.
    /// </summary>
    private enum Mode { Fields, Suggest }

    private sealed record FieldInfo( string Label, string Prefix, string Placeholder );

    private sealed record Option( string Key, string Text, string? Hint );

    /// <summary>
    /// Remove is a closure that clears the parameter behind the chip. IsDefault is true only for
    /// the plain "Open only" chip.
    /// </summary>
    private sealed record Chip( string Text, bool IsDefault, Action Remove );

    /// <summary>
    /// Supplies the label and prefix shown in field-list mode. The date fields have empty
    /// placeholders because they are entered through the range picker, not as text.
    /// </summary>
    private static readonly Dictionary<FieldKey, FieldInfo> Fields = new() {
        [ Description ] = new( "Description", "desc:", "Search descriptions, or type assigned: due: glue: …" ),
        [ AssignedTo ] = new( "Assigned To", "assigned:", "Name" ),
        [ Glue ] = new( "Glue", "glue:", "Job or bid number" ),
        [ DueDate ] = new( "Due Date", "due:", "" ),
        [ CompletedOn ] = new( "Completed Date", "completed:", "" ),
        [ CreatedDate ] = new( "Created Date", "created:", "" ),
        [ CreatedBy ] = new( "Created By", "by:", "Name" ),
        [ Bucket ] = new( "Bucket", "bucket:", "Bucket name" ),
        [ ActiveDays ] = new( "Active Days", "days:", "Open, plus done in the last N days" ),
        [ Active ] = new( "Open only", "open:", "" )
    };

    private FieldKey _field = Description;
    private string _text = string.Empty;

    private Mode _mode = Mode.Fields;
    private bool _open;
    /// <summary>
    /// Index into Options of the highlighted entry; it may exceed the list, which
    /// ElementAtOrDefault absorbs.
    /// </summary>
    private int _hi;

    private ElementReference _input;
    private MudBlazor.MudDateRangePicker? _range;
    /// <summary>
    /// Request flags, consumed and cleared in OnAfterRenderAsync.
    /// </summary>
    private bool _openRange;
    private bool _focusInput;
    // Swallows the focus event for a beat after our own programmatic focus.
    private DateTime _quietUntil;

    [Parameter, EditorRequired] public required Dorririo.UI.Tasks.ITaskWorkbench VM { get; set; }

    /// <summary>
    /// Setters called through P change the view model's parameters directly, so chips and commits
    /// need no copy-back.
    /// </summary>
    private TaskQueryParameters P => VM.Parameters;
    private bool ShowGlue => VM.ShowGlueParameter;

    private static bool IsDate( FieldKey f )
        => f is DueDate or CompletedOn or CreatedDate;

    // The field list or the suggestions, depending on mode.
    private List<Option> Options {
        // Options is rebuilt on every access, so each read reflects the current mode, text and
        // parameters.
        get {
            if ( _mode is Mode.Fields ) {
                // Glue is listed only when ShowGlue is on. Active shows "toggle" instead of a
                // prefix, and its text names what picking it will do: with Active set and no
                // ActiveDays it offers "Show completed tasks too".
                return [
                    .. Fields.Where( f => f.Key != Glue || ShowGlue ).Select( f => new Option(
                        f.Key.ToString(),
                        f.Key == Active
                            ? ( P.Active && !P.ActiveDays.HasValue ? "Show completed tasks too" : "Open tasks only" )
                            : f.Value.Label,
                        f.Key == Active ? "toggle" : f.Value.Prefix ) )
                ];
            }

            // Suggestions drop empty names and keep case-insensitive substring matches,
            // deduplicated and capped at 8. For example, the term "an" over Ann, Dan, Ann, Bob
            // yields Ann and Dan.
            string term = _text.Trim();
            IEnumerable<string> source = _field switch {
                AssignedTo or CreatedBy => VM.UserLinks.Select( u => u?.DisplayName ?? "" ),
                Bucket => TaskBuckets.Suggest( VM.Tasks.Select( t => t.Bucket ), term ),
                _ => []
            };

            return [
                .. source
                    .Where( n => n.Length > 0 && ( term.Length == 0 || n.Contains( term, StringComparison.OrdinalIgnoreCase ) ) )
                    .Distinct()
                    .Take( 8 )
                    .Select( n => new Option( n, n, null ) )
            ];
        }
    }

    /// <summary>
    /// Null when the dropdown is closed or the index has no entry.
    /// </summary>
    private string? Highlighted => _open ? Options.ElementAtOrDefault( _hi )?.Key : null;

    private string ResultText => VM.Tasks.Count switch {
        0 => "No tasks match",
        1 => "1 task",
        var n => $"{n} tasks"
    };

    private List<Chip> Chips {
        get {
            List<Chip> chips = [];

            // ActiveDays wins over Active, so at most one activity chip appears and it is always
            // first.
            if ( P.ActiveDays is int days ) {
                chips.Add( new( $"Open + done in {days} days", false, () => P.ActiveDays = null ) );
            } else if ( P.Active ) {
                chips.Add( new( "Open only", true, () => P.Active = false ) );
            }

            void Add( string label, string? v, Action clear ) {
                if ( !string.IsNullOrWhiteSpace( v ) ) chips.Add( new( $"{label}: {v}", false, clear ) );
            }

            void AddRange( string label, DateRange? r, Action clear ) {
                // An open end shows as "…", so a due range starting March 4 with no end reads
                // "Due: 3/4–…".
                if ( r is null or { Start: null, End: null } ) return;

                chips.Add( new( $"{label}: {r.Start?.ToString( "M/d" ) ?? "…"}–{r.End?.ToString( "M/d" ) ?? "…"}", false, clear ) );
            }

            Add( "Description", P.Description, () => P.Description = null );
            Add( "Assigned", P.AssignedTo, () => P.AssignedTo = null );
            if ( ShowGlue ) Add( "Glue", P.Glue, () => P.Glue = null );
            AddRange( "Due", P.DueDate, () => P.DueDate = null );
            AddRange( "Completed", P.CompletedOn, () => P.CompletedOn = null );
            AddRange( "Created", P.CreatedDate, () => P.CreatedDate = null );
            Add( "Created by", P.CreatedBy, () => P.CreatedBy = null );
            Add( "Bucket", P.Bucket, () => P.Bucket = null );

            return chips;
        }
    }

    /// <summary>
    /// The range picker is opened before the input is focused; a date field never asks for input
    /// focus through FocusInput.
    /// </summary>
    protected override async Task OnAfterRenderAsync( bool firstRender ) {
        // The range picker can only be opened once it has rendered.
        if ( _openRange && _range is not null ) {
            _openRange = false;
            await _range.OpenAsync();
        }

        if ( _focusInput ) {
            _focusInput = false;
            // Set before focusing so that the resulting OnFocus, which can arrive slightly late,
            // falls inside the 400 ms window and is ignored.
            _quietUntil = DateTime.UtcNow.AddMilliseconds( 400 );

            // Best-effort: the input may already be gone (e.g. swapped for the range picker).
            await ElementFocus.TryAsync( () => _input.FocusAsync().AsTask() );
        }
    }

    /// <summary>Commits any typed text, otherwise reruns the search.</summary>
    public void Find() {
        // Date fields never hold committable text, so for them Find only reruns the search.
        if ( !IsDate( _field ) && !string.IsNullOrWhiteSpace( _text ) ) {
            Commit( _text );
            return;
        }

        VM.FindTasks();
    }

    private void FocusInput() => _focusInput = !IsDate( _field );

    // A programmatic focus (after a commit, a pick or a toggle) must not pop the panel open again.
    private void OnFocus() {
        if ( DateTime.UtcNow < _quietUntil ) return; // our own focus event, ~one tick late

        // Opens the field list only for an empty, closed box, so focusing with text already typed
        // leaves the dropdown alone.
        if ( _text.Length == 0 && !_open ) ShowFields();
    }

    private void ShowFields() {
        _mode = Mode.Fields;
        // Highlights the current field. When it is missing from the list (Glue while hidden),
        // FindIndex returns -1 and the highlight clamps to 0.
        _hi = Math.Max( 0, Options.FindIndex( o => o.Key == _field.ToString() ) );
        _open = true;
    }

    // The caret is a button: clicking it while the field list is open closes it.
    private void ToggleFields() {
        if ( _open && _mode == Mode.Fields ) Close();
        else ShowFields();
        // The input is refocused even when closing, and the quiet window keeps that focus from
        // reopening the list.
        _focusInput = true;
    }

    private void Close() => _open = false;

    private void OnInput( ChangeEventArgs e ) {
        _text = e.Value?.ToString() ?? string.Empty;

        // When a prefix is recognised, the field switches and only the remainder stays in the box.
        if ( TaskSearchPrefix.TryParse( _text, ShowGlue, out TaskSearchPrefix.Parsed p ) ) {
            FieldKey f = ToField( p.Field );
            SetField( f );
            _text = p.Remainder;
            if ( IsDate( f ) ) return;                      // date field is picked via the picker itself
        }

        ShowSuggestions();
    }

    /// <summary>
    /// Active has no prefix mapping here; any field value without a case throws.
    /// </summary>
    private static FieldKey ToField( TaskSearchPrefix.Field field ) => field switch {
        TaskSearchPrefix.Field.Description => Description,
        TaskSearchPrefix.Field.AssignedTo => AssignedTo,
        TaskSearchPrefix.Field.Glue => Glue,
        TaskSearchPrefix.Field.DueDate => DueDate,
        TaskSearchPrefix.Field.CompletedOn => CompletedOn,
        TaskSearchPrefix.Field.CreatedDate => CreatedDate,
        TaskSearchPrefix.Field.CreatedBy => CreatedBy,
        TaskSearchPrefix.Field.Bucket => Bucket,
        TaskSearchPrefix.Field.ActiveDays => ActiveDays,
        _ => throw new ArgumentOutOfRangeException( nameof( field ), field, null )
    };

    private void ShowSuggestions() {
        _mode = Mode.Suggest;
        _hi = 0;
        // Because && binds tighter than ||, this opens for any non-empty text with matches, or for
        // the name and bucket fields whenever they have options, even with no text.
        _open = _text.Length > 0 && Options.Count > 0
            || _field is AssignedTo or CreatedBy or Bucket && Options.Count > 0;    // small lists just offer themselves
    }

    private void SetField( FieldKey f ) {
        _field = f;
        _open = false;

        if ( IsDate( f ) ) _openRange = true;
        else _focusInput = true;

        // These fields show their suggestions as soon as they are chosen, which reopens the
        // dropdown right after it was closed above.
        if ( f is AssignedTo or CreatedBy or Bucket ) ShowSuggestions();
    }

    /// <summary>
    /// Leaves _open unchanged; callers close the dropdown themselves when needed.
    /// </summary>
    private void ResetField() {
        _field = Description;
        _text = string.Empty;
        _focusInput = true;
    }

    private void OnKey( KeyboardEventArgs e ) {
        switch ( e.Key ) {
            case "ArrowDown" or "ArrowUp" when _open:
                // Adding Count − 1 modulo Count steps back with wrap-around: with 3 options,
                // ArrowUp from 0 gives (0 + 2) % 3 = 2.
                if ( Options.Count > 0 ) _hi = ( _hi + ( e.Key == "ArrowDown" ? 1 : Options.Count - 1 ) ) % Options.Count;
                return;

            case "ArrowDown" or "ArrowUp":
                if ( _text.Length == 0 ) ShowFields();
                else ShowSuggestions();
                return;

            // In field-list mode Enter picks a field only while the box is empty; otherwise the
            // typed text is committed as a description.
            case "Enter" when _open && Options.ElementAtOrDefault( _hi ) is { } opt && ( _mode != Mode.Fields || _text.Length == 0 ):
                Pick( opt );
                return;

            case "Enter":
                Commit( _text );
                return;

            case "Escape" when _open:
                Close();
                return;

            case "Escape" when _field != Description:
                ResetField();                               // back to plain search, still one box
                return;

            // Backspace on an empty box first drops a non-default field, and only on a later press
            // removes the last chip.
            case "Backspace" when _text.Length == 0 && _field != Description:
                ResetField();
                return;

            case "Backspace" when _text.Length == 0:
                List<Chip> chips = Chips;
                if ( chips.Count > 0 ) {
                    // The last chip is the last non-empty field in Chips order, ending with
                    // Bucket.
                    chips[ ^1 ].Remove();                  // peel the last chip off
                    Find();
                }
                return;
        }
    }

    private void Pick( Option opt ) {
        if ( _mode == Mode.Fields ) {
            FieldKey key = Enum.Parse<FieldKey>( opt.Key );

            if ( key == Active ) {
                // Flips between open-only and all tasks. With ActiveDays = 7, showCompletedToo is
                // false, so Active becomes true and the day limit is dropped.
                bool showCompletedToo = P.Active && P.ActiveDays is null;
                P.ActiveDays = null;
                P.Active = !showCompletedToo;
                Close();
                Find();                                     // this one changes the search outright
                _focusInput = true;
                return;
            }

            SetField( key );
        } else {
            Commit( opt.Text );
        }
    }

    /// <summary>
    /// Empty text still resets the box and searches. Unparsable or non-positive day counts fall
    /// through to default, as date fields do, and return with the text and field left in place and
    /// no search run.
    /// </summary>
    private void Commit( string raw ) {
        string v = raw.Trim();

        if ( v.Length > 0 ) {
            switch ( _field ) {
                case Description: P.Description = v; break;
                case AssignedTo: P.AssignedTo = v; break;
                case Glue: P.Glue = v; break;
                case CreatedBy: P.CreatedBy = v; break;
                case Bucket: P.Bucket = v; break;
                // Setting ActiveDays also forces Active on, which matches how Chips treats a day
                // limit.
                case ActiveDays when int.TryParse( v, out int days ) && days > 0:
                    P.ActiveDays = days;
                    P.Active = true;
                    break;
                default: return;                            // date fields never commit as text
            }
        }

        _text = string.Empty;
        _field = Description;
        Close();
        _focusInput = true;
        VM.FindTasks();                                     // one search, not one per keystroke
    }

    private void OnRangePicked( MudBlazor.DateRange r ) {
        // A null range yields both ends null, which Chips shows as no chip. For a non-date field
        // nothing is stored, but the box still resets and searches.
        DateRange picked = new() { Start = r?.Start, End = r?.End };

        switch ( _field ) {
            case DueDate: P.DueDate = picked; break;
            case CompletedOn: P.CompletedOn = picked; break;
            case CreatedDate: P.CreatedDate = picked; break;
        }

        ResetField();
        // ResetField has just emptied _text, so Find always reruns the search here.
        Find();                                             // picking a range also commits it
    }

    private void RemoveChip( Chip chip ) {
        chip.Remove();
        Find();                                             // chips run the search, same as the field box
    }
}
