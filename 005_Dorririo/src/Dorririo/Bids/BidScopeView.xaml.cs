/*
 * A WPF user control that keeps a rich text editor and a bound Rtf string in step, and reports
 * edits through a bubbling Updated event. Edits schedule a 400 ms commit; the commit pushes the
 * editor's Content binding to its source and then copies DelayedRtf into Rtf. When the Rtf binding
 * resolves to a different record, any pending edit is converted and written to the record it was
 * typed for, and the editor is then reloaded. The static CurrentFocus and PendingEditors are
 * shared by all instances: only the focused view records edits, and CommitFocusedEditorMarkdown
 * flushes every pending view. It also builds a filtered list of snippets from a cache repository
 * and inserts a clicked snippet as HTML at the caret.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Cards.Documents;
using Cards.Services;

using DevExpress.Xpf.RichEdit;

using DynamicData;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Bids;

public partial class BidScopeView : UserControl
{
    /// <summary>
    /// Raised later by RaiseUpdatedEvent with a ScopeUpdatedEventArgs whose Item is the edited
    /// record; it bubbles, so any ancestor can handle it.
    /// </summary>
    public static readonly RoutedEvent UpdatedEvent = EventManager.RegisterRoutedEvent(nameof(Updated), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BidScopeView));
    /// <summary>
    /// Each change of Locator calls RefreshSnippets, which does nothing while the locator is null.
    /// </summary>
    public static readonly DependencyProperty LocatorProperty =
        DependencyProperty.Register(nameof(Locator), typeof(ILocator), typeof(BidScopeView), new PropertyMetadata(null,LocatorChanged));
    public static readonly DependencyProperty IsReadOnlyProperty =
        DependencyProperty.Register(nameof(IsReadOnly), typeof(Boolean), typeof(BidScopeView), new PropertyMetadata(false));
    public static readonly DependencyProperty ShowToolbarProperty =
        DependencyProperty.Register(nameof(ShowToolbar), typeof(Boolean), typeof(BidScopeView), new PropertyMetadata(true));
    public static readonly DependencyProperty ShowLeftBarProperty =
        DependencyProperty.Register(nameof(ShowLeftBar), typeof(Boolean), typeof(BidScopeView), new PropertyMetadata(true));

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(nameof(Text), typeof(string), typeof(BidScopeView), new PropertyMetadata(null));
    public static readonly DependencyProperty HeaderProperty =
        DependencyProperty.Register(nameof(Header), typeof(string), typeof(BidScopeView), new PropertyMetadata(null));
    /// <summary>
    /// RtfChanged compares the binding's resolved source with _loadedSource to tell a scope switch
    /// from an ordinary content change.
    /// </summary>
    public static readonly DependencyProperty RtfProperty =
        DependencyProperty.Register(nameof(Rtf), typeof(string), typeof(BidScopeView), new PropertyMetadata(null, RtfChanged));


    /// <summary>
    /// A private mirror of Rtf; DelayedRTFChanged copies it back to Rtf only for the focused view,
    /// and only when the two differ.
    /// </summary>
    public static readonly DependencyProperty DelayedRtfProperty =
        DependencyProperty.Register(nameof(DelayedRtf), typeof(string), typeof(BidScopeView), new PropertyMetadata(null, DelayedRTFChanged));

    public static readonly DependencyProperty SnippetsProperty =
        DependencyProperty.Register(nameof(Snippets), typeof(DocumentSet<scopeSnippet>), typeof(BidScopeView));

    /// <summary>
    /// Shared by all instances; the view that first calls GetScopeId gets the current value, and
    /// the counter then moves on.
    /// </summary>
    static int controlcounter = 1;
    /// <summary>
    /// Created on the first RefreshSnippets with a non-null Locator and reused after that, even if
    /// Locator changes later.
    /// </summary>
    private CacheRepository rep;
    Guid controlId;
    /// <summary>
    /// Holds the record and property name captured when an edit starts, so the edit can still reach
    /// that record after the binding has moved to another.
    /// </summary>
    readonly ScopeEditorPendingEdit _pendingEdit = new ScopeEditorPendingEdit();
    /// <summary>
    /// Created on the first scheduled commit and then reused; each new edit restarts the interval,
    /// so the commit runs only after typing pauses for 400 ms.
    /// </summary>
    DispatcherTimer? _commitTimer;
    /// <summary>
    /// Set while CommitEditorMarkdown runs, so the Rtf changes it causes are not taken as a scope
    /// switch and a nested commit returns at once.
    /// </summary>
    bool _committingEditor;
    /// <summary>
    /// Set during ReloadEditor so that content changes caused by the reload are not scheduled as
    /// user edits.
    /// </summary>
    bool _loadingEditor;
    /// <summary>
    /// The Rtf binding source that was last loaded into the editor.
    /// </summary>
    object? _loadedSource;
    string? _scopeid;
    // Richeditors are created recreated a lot.  Only save the edit
    // of the current focused editor.  Focus lost from an editor 
    // focus changed to another 
    static BidScopeView CurrentFocus;
    // Multiple Richeditors can be used on one view.
    // A circular reference occurs if each view references it
    // children and each child references the the view.
    // Keep focused changed pending edits in a ststic list
    // so they can be comitted when ever editis desired.
    static readonly HashSet<BidScopeView> PendingEditors = [];
    /// <summary>
    /// Fetched from this control's resource dictionary on every access.
    /// </summary>
    MarkdownScopeContentConverter Converter => (MarkdownScopeContentConverter)Resources["MarkdownScopeContentConverter"];

    public BidScopeView()
    {
        controlId = Guid.NewGuid();

        InitializeComponent();

        // Unloading commits any pending edit and releases the timer handler and the static
        // references to this view.
        Unloaded += OnUnloaded;
        DataContextChanged += OnDataContextChanged;
    }

    object? CurrentRtfSource()
    {
        // Null when Rtf is not data-bound or the binding has not resolved a source.
        var expression = BindingOperations.GetBindingExpression(this, RtfProperty);

        return expression?.ResolvedSource;
    }

    void ScheduleEditorCommit()
    {
        var expression = BindingOperations.GetBindingExpression(this, RtfProperty);

        // Ties the edit to the record Rtf is bound to right now.
        _pendingEdit.Begin(
            source: expression?.ResolvedSource,
            sourcePropertyName: expression?.ResolvedSourcePropertyName);

        // Adding an existing member leaves the HashSet unchanged, so repeated keystrokes register
        // the view only once.
        PendingEditors.Add(this);

        _commitTimer ??= new DispatcherTimer(DispatcherPriority.ContextIdle)
        {
            Interval = TimeSpan.FromMilliseconds(400)
        };

        // Stop followed by Start restarts the 400 ms interval; removing the handler before adding
        // it keeps exactly one subscription however often this runs.
        _commitTimer.Stop();
        _commitTimer.Tick -= CommitTimerTick;
        _commitTimer.Tick += CommitTimerTick;
        _commitTimer.Start();
    }

    private void CommitTimerTick(object? sender, EventArgs e)
    {
        CommitEditorMarkdown();
    }

    void ClearPendingEdit()
    {
        _commitTimer?.Stop();
        _pendingEdit.Clear();
        PendingEditors.Remove(this);
    }

    void CommitEditorMarkdown()
    {
        // Stopping the timer first keeps a tick that is already due from committing a second time.
        _commitTimer?.Stop();

        if (_committingEditor)
        {
            return;
        }

        // The edit was captured for a different record than the one Rtf now resolves to, so it is
        // written to that original record and the editor is reloaded, rather than pushed through
        // the binding into the new record.
        if (_pendingEdit.HasEdit && !_pendingEdit.BelongsTo(CurrentRtfSource()))
        {
            WritePendingEditToOriginal();
            ReloadEditor();
            return;
        }

        _committingEditor = true;

        try
        {
            // The editor content goes through its own binding first; Rtf then takes DelayedRtf
            // only if the two differ.
            richeditor.GetBindingExpression(RichEditControl.ContentProperty)?.UpdateSource();
            FlushDelayedRtfToRtf();
        }
        finally
        {
            // The finally block resets the flag and clears the pending state even if a binding
            // update throws.
            _committingEditor = false;
            ClearPendingEdit();
        }
    }

    void FlushDelayedRtfToRtf()
    {
        // When ScopeEditorContentGate.Same reports equal values, Rtf is not set and Updated is not
        // raised.
        if (ScopeEditorContentGate.Same(Rtf, DelayedRtf))
        {
            return;
        }

        Rtf = DelayedRtf;
        RaiseUpdatedEvent();
    }

    /// <summary>
    /// Converts the editor content once; used only when committing a pending edit
    /// before the bound dataRow is detached (scope switch).
    /// </summary>
    void WritePendingEditToOriginal()
    {
        if (!_pendingEdit.HasEdit)
        {
            ClearPendingEdit();
            return;
        }

        // The current editor content is converted once, through the converter's EditorMarkdown.
        string markdown = Converter.EditorMarkdown(richeditor.Content);

        object? edited = _pendingEdit.WriteTo(markdown);

        ClearPendingEdit();

        if (edited != null)
        {
            // Raised only when WriteTo returns a non-null object, which becomes the event's Item.
            RaiseUpdatedEvent(edited);
        }
    }

    void ReloadEditor()
    {
        // Recording the new source first lets later RtfChanged calls for the same record pass as
        // ordinary changes.
        _loadedSource = CurrentRtfSource();

        _loadingEditor = true;

        try
        {
            Converter.Reset();

            // If DelayedRtf already equals Rtf, assigning it would trigger nothing, so the
            // editor's Content binding is refreshed directly; otherwise the assignment drives the
            // reload, and DelayedRTFChanged then sees equal values and writes nothing back.
            if (ScopeEditorContentGate.Same(DelayedRtf, Rtf))
            {
                var binding = richeditor.GetBindingExpression(RichEditControl.ContentProperty);

                binding?.UpdateTarget();
            }
            else
            {
                DelayedRtf = Rtf;
            }
        }
        finally
        {
            _loadingEditor = false;
        }
    }

    public static void CommitPendingEdits()
    {
        // A snapshot is iterated because each commit calls ClearPendingEdit, which removes the
        // view from the set.
        foreach (BidScopeView view in PendingEditors.ToArray())
        {
            try
            {
                view.CommitEditorMarkdown();
            }
            catch
            {
                // the bound record may already be gone
                // a failed editor never blocks the save
            }
        }
    }

    /// <summary>
    /// Commit all pending editors and the currently focused editor.
    /// </summary>
    public static void CommitFocusedEditorMarkdown()
    {
        CommitPendingEdits();

        // The focused view is committed even if it had no scheduled edit, so its current content
        // still reaches Rtf.
        CurrentFocus?.CommitEditorMarkdown();
    }

    void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // A pending edit must be written back to the scope it was typed for.
        // Left active, a later commit could attach the edit to the wrong record.
        if (_pendingEdit.HasEdit)
        {
            WritePendingEditToOriginal();
        }
    }

    void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // An enabled timer means a scheduled commit has not run yet.
        if ((_commitTimer?.IsEnabled ?? false) || _pendingEdit.HasEdit)
        {
            // Make sure a pending edit is committed when the view goes away.

            CommitEditorMarkdown();
        }

        _commitTimer?.Stop();

        if (_commitTimer != null)
        {
            // ScheduleEditorCommit adds the handler back if this view is edited again.
            _commitTimer.Tick -= CommitTimerTick;
        }

        // Drops the static references, so an unloaded view is not kept alive or committed later by
        // CommitPendingEdits.
        PendingEditors.Remove(this);

        if (CurrentFocus == this)
        {
            CurrentFocus = null;
        }
    }

    protected virtual void RaiseUpdatedEvent(object? item = null)
    {
        // With no item given, the event carries the record the Rtf binding resolves to at the time
        // of the call.
        object edited = item ?? CurrentRtfSource();

        object? source = DataContext;

        // Source and item are captured now, but the event is raised at ContextIdle, after pending
        // input and binding work.
        Dispatcher.BeginInvoke(() => RaiseEvent(new ScopeUpdatedEventArgs(UpdatedEvent, source, edited)), DispatcherPriority.ContextIdle);
    }

    public event RoutedEventHandler Updated
    {
        add { AddHandler(UpdatedEvent, value); }
        remove { RemoveHandler(UpdatedEvent, value); }
    }

    public ILocator Locator
    {
        get { return (ILocator)GetValue(LocatorProperty); }
        set { SetValue(LocatorProperty, value); }
    }

    static void LocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is BidScopeView editor)
        {
            editor.RefreshSnippets();
        }
    }

    public bool IsReadOnly
    {
        get { return (bool)GetValue(IsReadOnlyProperty); }
        set { SetValue(IsReadOnlyProperty, value); }
    }

    public bool ShowToolbar
    {
        get { return (bool)GetValue(ShowToolbarProperty); }
        set { SetValue(ShowToolbarProperty, value); }
    }

    public bool ShowLeftBar
    {
        get { return (bool)GetValue(ShowLeftBarProperty); }
        set { SetValue(ShowLeftBarProperty, value); }
    }

    public string Text
    {
        get { return (string)GetValue(TextProperty); }
        set { SetValue(TextProperty, value); }
    }

    public string Header
    {
        get { return (string)GetValue(HeaderProperty); }
        set { SetValue(HeaderProperty, value); }
    }

    private string DelayedRtf
    {
        get { return (string)GetValue(DelayedRtfProperty); }
        set { SetValue(DelayedRtfProperty, value); }
    }

    private static void DelayedRTFChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only the focused editor writes its content back to Rtf.

        if (d is not BidScopeView editor || editor != CurrentFocus)
        {
            return;
        }

        // Stops the loop here: setting Rtf runs RtfChanged, which finds DelayedRtf equal and
        // returns.
        if (ScopeEditorContentGate.Same(editor.Rtf, editor.DelayedRtf))
        {
            return;
        }

        editor.Rtf = editor.DelayedRtf;

        editor.RaiseUpdatedEvent();
    }

    public string GetScopeId()
    {
        // Assigned once, lazily: with controlcounter at 1 the first caller gets "Control1" and the
        // counter becomes 2; later calls return the same string.
        _scopeid ??= "Control" + controlcounter++;

        return _scopeid;
    }

    public string ScopeId => GetScopeId();  

    public string Rtf
    {
        get { return (string)GetValue(RtfProperty); }
        set { SetValue(RtfProperty, value); }
    }

    private static void RtfChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not BidScopeView editor)
        {
            return;
        }

        // The check is skipped during a commit, because the commit itself sets Rtf.
        if (!editor._committingEditor && editor.CurrentRtfSource() != editor._loadedSource)
        {
            // The bound record has changed (scope switch).
            // Commit any pending edit to the old scope first, then load the new one.
            editor.WritePendingEditToOriginal();
            editor.ReloadEditor();
            return;
        }

        // Equal values end the exchange here, so Rtf and DelayedRtf never set each other back and
        // forth.
        if (ScopeEditorContentGate.Same(editor.DelayedRtf, editor.Rtf))
        {
            return;
        }

        editor.DelayedRtf = editor.Rtf;
    }

    public bool ForScope { get; set; }
    public bool ForExclusions { get; set; }

    private void richeditor_DocumentLoaded(object sender, EventArgs e)
    {
        // Applied to each loaded document: Times New Roman 12 pt, Letter paper in portrait, and
        // quarter-inch left and right margins.
        richeditor.Document.DefaultCharacterProperties.FontName = "Times New Roman";
        richeditor.Document.DefaultCharacterProperties.FontSize = 12f;
        richeditor.Document.Sections[0].Page.PaperKind = DevExpress.Drawing.Printing.DXPaperKind.Letter;
        richeditor.Document.Sections[0].Page.Landscape = false;
        // The unit is set to inches before the margins, so 0.25 is read as a quarter inch.
        richeditor.Document.Unit = DevExpress.Office.DocumentUnit.Inch;
        richeditor.Document.Sections[0].Margins.Left = .25f;
        richeditor.Document.Sections[0].Margins.Right = .25f;
    }

    private void ToggleButton_Checked(object sender, RoutedEventArgs e)
    {
        if (sender is ToggleButton toggle)
        {
            // Pushes IsChecked to its source straight away, so the Updated event raised next
            // reflects the new state.
            var expression = toggle.GetBindingExpression(ToggleButton.IsCheckedProperty);

            expression?.UpdateSource();
        }

        RaiseUpdatedEvent();
    }

    public DocumentSet<scopeSnippet>? Snippets
    {
        get { return (DocumentSet<scopeSnippet>?)GetValue(SnippetsProperty); }
        set { SetValue(SnippetsProperty, value); }
    }

    private void RefreshSnippets()
    {
        if (Locator == null)
        {
            return;
        }

        rep ??= new CacheRepository(Locator.ErrorService(), Locator);

        var service = Locator.Current.Resolve<ScopeSnippetService>();

        // The fetch runs asynchronously; its results are stored in the repository on the UI
        // thread.
        service.GetScopeSnippets()

            .ContinueWith(t => Dispatcher.Invoke(() => rep.StoreItems(t.Result)));

        // The previous set is disposed before it is replaced; the new set is built from a live
        // cache connection, so items stored later by the fetch appear once they pass Filter.
        Snippets?.Dispose();

        Snippets = rep.CacheConnect<scopeSnippet>().Filter(Filter).DocumentSet();
    }

    bool Filter(scopeSnippet snippet)
    {
        // ForScope and ForExclusions are read each time an item is filtered.
        return BidScopeMarkdown.MatchesSnippet(snippet, ForScope, ForExclusions);
    }

    private void scopeSnippetClicked(object sender, RoutedEventArgs e)
    {
        if (sender is Control temp && temp.DataContext is scopeSnippet sl)
        {
            var position = richeditor.Document.CaretPosition;

            // A null HTML conversion inserts an empty string.
            string html = ScopeMarkup.ToHtml(sl.Scope) ?? "";

            var dr =  richeditor.Document.InsertHtmlText(position, html);

            snippetPopup.IsOpen = false;

            // The inserted range is selected and the editor takes focus again after the popup
            // closes.
            richeditor.Document.Selection = dr;

            richeditor.Focus();

            // The commit is queued at ContextIdle so that it runs after the insertion and the
            // focus change have been processed.
            Dispatcher.BeginInvoke(CommitEditorMarkdown, DispatcherPriority.ContextIdle);
        }
    }

    private void popup_checked(object sender, RoutedEventArgs e)
    {
        snippetPopup.IsOpen = true;
    }
    private void popup_unchecked(object sender, RoutedEventArgs e)
    {
        snippetPopup.IsOpen = false;
    }
    private void popup_lostfocus(object sender, RoutedEventArgs e)
    {
        snippetPopup.IsOpen = false;
    }

    private void barManager1_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
    {
        // Commit at low Dispatcher priority after the click has been processed.
        Dispatcher.BeginInvoke(CommitEditorMarkdown, DispatcherPriority.ContextIdle);
        // Both are queued at ContextIdle, and the commit was queued first, so it runs before the
        // Updated event is raised.
        RaiseUpdatedEvent();
    }

    private void search_click(object sender, RoutedEventArgs e)
    {
        try
        {
            var position = richeditor.Document.Selection;

            // Reads the editor's current selection as text.
            var text = richeditor.Selection.TrimNull();

            var scope = DataContext;

            // The range runs from the start of the document to the end of the selection, so the
            // count passed on reflects text up to and including the selection.
            var dr = richeditor.Document.CreateRange(0, position.End.ToInt());

            var count = richeditor.Document.GetText(dr).GetCount(text);

            // The call is bound at run time; if DataContext is null or has no matching
            // SearchSelection, it throws and the empty catch swallows the error.
            dynamic temp = scope ?? new object();

            temp.SearchSelection(text, ForExclusions, count);
        }
        catch
        {
        }
    }

    private void lostFocus(object sender, RoutedEventArgs e)
    {
        // On focus loss the commit runs at once, and Updated follows.
        CommitEditorMarkdown();
        RaiseUpdatedEvent();
    }

    private void richeditor_ContentChanged(object sender, EventArgs e)
    {
        // Never route edits from other editors to the focused editor's scope.
        if (_committingEditor || _loadingEditor || CurrentFocus != this)
        {
            return;
        }

        // Only the focused view, and not during a load or a commit, starts or restarts the delayed
        // commit.
        ScheduleEditorCommit();
    }

    private void TextKeyboardFocused(object sender, KeyboardFocusChangedEventArgs e)
    {
        // Stays set until another view takes focus or this view is unloaded.
        CurrentFocus = this;
    }
}

/// <summary>
/// Source is the view's DataContext at the time of the raise, and Item is the edited record.
/// </summary>
public class ScopeUpdatedEventArgs : RoutedEventArgs
{
    public ScopeUpdatedEventArgs(RoutedEvent routedEvent, object? source, object item) : base(routedEvent, source)
    {
        Item = item;
    }

    public object Item { get; }
}
