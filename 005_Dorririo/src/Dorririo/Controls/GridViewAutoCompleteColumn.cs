/*
 * Turns a grid column into an editable combo box whose suggestions come from a fixed list, from a
 * binding, or from a method run for each row, and writes typed text back into the row. The
 * constructor installs the combo settings, and OnLoaded copies the column's properties into them
 * and hooks the view's ShownEditor event. Each time this column's editor opens, OnShownEditor
 * attaches change and new-value handlers, rebuilds the item list for that row when
 * ItemsSourceMethod is set, and removes the handlers when the editor hides. Row fields are read
 * and written by reflection along a dotted FieldName path.
 */
using System.Collections;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using Calteto.UI.Tools;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace DorriRio.Controls;

public class GridViewAutoCompleteColumn : GridColumn
{

    public static readonly DependencyProperty ItemsSourceProperty
        = DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(GridViewAutoCompleteColumn));

    public static readonly DependencyProperty ItemsSourceBindingProperty
        = DependencyProperty.Register(nameof(ItemsSourceBinding), typeof(Binding), typeof(GridViewAutoCompleteColumn));

    public static readonly DependencyProperty ItemsSourceMethodProperty
        = DependencyProperty.Register(nameof(ItemsSourceMethod), typeof(string), typeof(GridViewAutoCompleteColumn));

    /// <summary>
    /// Defaults to StartsWith; OnLoaded copies it into the settings and turns AutoComplete off when
    /// it is Contains.
    /// </summary>
    public static readonly DependencyProperty SuggestionModeProperty
        = DependencyProperty.Register(nameof(SuggestionMode), typeof(FilterCondition),
            typeof(GridViewAutoCompleteColumn),
            new PropertyMetadata(FilterCondition.StartsWith));

    public static readonly DependencyProperty AutoDropdownProperty
        = DependencyProperty.Register(nameof(AutoDropdown), typeof(bool), typeof(GridViewAutoCompleteColumn),
            new PropertyMetadata(false));

    /// <summary>
    /// One settings object serves every cell of the column; OnLoaded fills its list and filter
    /// after the column's own properties are set.
    /// </summary>
    private readonly ComboBoxEditSettings _settings;

    public GridViewAutoCompleteColumn()
    {
        // FilterCondition here is only a starting value, because OnLoaded replaces it with
        // SuggestionMode.
        _settings = new ComboBoxEditSettings
        {
            IsTextEditable = true,
            IncrementalFiltering = true,
            AutoComplete = true,
            ImmediatePopup = true,
            ValidateOnTextInput = false,
            FilterCondition = FilterCondition.StartsWith
        };
        EditSettings = _settings;
        Loaded += OnLoaded;
    }

    public IEnumerable ItemsSource
    {
        get => (IEnumerable)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public Binding ItemsSourceBinding
    {
        get => (Binding)GetValue(ItemsSourceBindingProperty);
        set => SetValue(ItemsSourceBindingProperty, value);
    }

    public string ItemsSourceMethod
    {
        get => (string)GetValue(ItemsSourceMethodProperty);
        set => SetValue(ItemsSourceMethodProperty, value);
    }

    public FilterCondition SuggestionMode
    {
        get => (FilterCondition)GetValue(SuggestionModeProperty);
        set => SetValue(SuggestionModeProperty, value);
    }

    public bool AutoDropdown
    {
        get => (bool)GetValue(AutoDropdownProperty);
        set => SetValue(AutoDropdownProperty, value);
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // The list sources are read here once, so an ItemsSource or ItemsSourceBinding set after
        // the column loads reaches the settings only when Loaded fires again.
        _settings.FilterCondition = SuggestionMode;
        // AutoComplete is turned off only for Contains; StartsWith or any other mode keeps it on.
        _settings.AutoComplete = SuggestionMode != FilterCondition.Contains;
        _settings.ImmediatePopup = true;

        // A binding wins over a fixed list
        if (ItemsSourceBinding != null)
            BindingOperations.SetBinding(_settings,
                LookUpEditSettingsBase.ItemsSourceProperty, ItemsSourceBinding);
        else if (ItemsSource != null)
            _settings.ItemsSource = ItemsSource;

        // The retry is queued at Loaded priority and made only once, and its result is ignored, so
        // if the view is still missing then no editor hooks are made.
        if (!HookView())
            // The view is assigned after the column loads; re-hook once it's in place
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => { HookView(); }));
    }

    /// <summary>
    /// Returns false while the column has no GridViewBase view; removing the handler before adding
    /// it keeps a single subscription when Loaded runs more than once.
    /// </summary>
    private bool HookView()
    {
        if (View is not GridViewBase view)
            return false;

        view.ShownEditor -= OnShownEditor;
        view.ShownEditor += OnShownEditor;
        return true;
    }

    /// <summary>
    /// Adds typed text to the box's suggestions. The current items are copied into a new list, the
    /// text is appended unless a string item already matches it ignoring case, and the new list is
    /// assigned back. With items ["Apple"] and text "apple", nothing is appended, but the list is
    /// still replaced and true is returned. Returns false only for a null box or empty text.
    /// </summary>
    public static bool AcceptNewText(ComboBoxEdit box, string text)
    {
        if (box == null || string.IsNullOrEmpty(text)) return false;

        var items = CopyItems(box.ItemsSource as IEnumerable);
        if (!ContainsText(items, text))
            items.Add(text);

        box.ItemsSource = items;
        return true;
    }

    /// <summary>
    /// Always returns a new List, which is empty for a null source, so callers can add to it
    /// without touching the source.
    /// </summary>
    private static IList CopyItems(IEnumerable items)
    {
        var list = new List<object>();
        if (items == null) return list;
        foreach (var item in items) list.Add(item);
        return list;
    }

    /// <summary>
    /// Only string items count, compared ordinally ignoring case; items of other types never match.
    /// </summary>
    private static bool ContainsText(IList list, string text)
    {
        foreach (var item in list)
            if (item is string s && string.Equals(s, text, StringComparison.OrdinalIgnoreCase))
                return true;
        return false;
    }

    /// <summary>
    /// Runs for every editor the view shows, so it first filters down to this column's combo boxes.
    /// </summary>
    private void OnShownEditor(object sender, EditorEventArgs e)
    {
        if (e.Column != this || e.Editor is not ComboBoxEdit box)
            return;
        if (sender is not GridViewBase view)
            return;

        // Each pair removes the handler before adding it, so a box shown again does not get
        // handlers twice. These are attached before the ItemsSourceMethod check, so fixed or bound
        // lists still get write-back and new-value handling.
        box.EditValueChanged -= OnEditValueChanged;
        box.EditValueChanged += OnEditValueChanged;

        box.ProcessNewValue -= OnProcessNewValue;
        box.ProcessNewValue += OnProcessNewValue;

        // Captures this box and this view. It ignores other editors hiding, and when this box
        // hides it detaches the box handlers and itself.
        void OnHidden(object s, EditorEventArgs args)
        {
            if (args.Editor != box) return;
            box.EditValueChanged -= OnEditValueChanged;
            box.ProcessNewValue -= OnProcessNewValue;
            view.HiddenEditor -= OnHidden;
        }

        view.HiddenEditor -= OnHidden;
        view.HiddenEditor += OnHidden;

        // Without a method, the shared settings list stays in use and no per-row list is built.
        if (string.IsNullOrWhiteSpace(ItemsSourceMethod))
            return;

        if (view.DataControl is not GridControl grid)
            return;
        var row = grid.GetRow(e.RowHandle);
        if (row == null || grid.DataContext == null)
            return;

        // The parsed method is run against the grid's DataContext and the row. Any result that is
        // not an IEnumerable, including null, gives an empty list, and a list result is copied so
        // that appending below leaves it unchanged.
        var list = ParseMethod(ItemsSourceMethod).Invoke(grid.DataContext, row) as IEnumerable;
        IList items = list == null ? new List<object>() : CopyItems(list);

        // Keep the row's current value listed even when the method didn't return it
        var current = ReadField(row, FieldName);
        // Example: if the method returns ["A","B"] and the row value is "c", the list becomes
        // ["A","B","c"]; a row value of "a" matches "A" and adds nothing. A field that is not a
        // string reads as null and is skipped.
        if (!string.IsNullOrEmpty(current) && !ContainsText(items, current))
            items.Add(current);

        box.ItemsSource = items;

        // With AutoDropdown, the popup opens each time the editor is shown.
        if (AutoDropdown)
            box.ShowPopup();
    }

    /// <summary>
    /// Marks the event handled only when AcceptNewText took the text, that is, when the box exists
    /// and the text is non-empty.
    /// </summary>
    private void OnProcessNewValue(DependencyObject sender, ProcessNewValueEventArgs e)
    {
        if (sender is ComboBoxEdit box && AcceptNewText(box, e.DisplayText))
            e.Handled = true;
    }

    /// <summary>
    /// Writes the editor's text into the row on each value change; the row comes from the view's
    /// FocusedRowHandle, not from the editor itself.
    /// </summary>
    private void OnEditValueChanged(object sender, EditValueChangedEventArgs e)
    {
        if (sender is not TextEdit edit || string.IsNullOrEmpty(FieldName))
            return;
        if (View?.DataControl is not GridControl grid)
            return;
        var row = grid.GetRow(View.FocusedRowHandle);
        if (row == null)
            return;

        WriteField(row, FieldName, edit.Text);
    }

    /// <summary>
    /// Walks the dotted path: "Customer.Name" reads row.Customer and then sets its Name. A missing
    /// or null step, a missing or read-only last property, or an equal current value ends the
    /// method without writing. The value is always a string, so reflection throws if the last
    /// property's type cannot take a string.
    /// </summary>
    private static void WriteField(object row, string fieldName, string value)
    {
        var target = row;
        var parts = fieldName.Split('.');
        for (int i = 0; i < parts.Length - 1; i++)
        {
            var next = target.GetType().GetProperty(parts[i])?.GetValue(target);
            if (next == null) return;
            target = next;
        }

        var property = target.GetType().GetProperty(parts[^1]);
        if (property == null || !property.CanWrite || Equals(property.GetValue(target), value))
            return;
        property.SetValue(target, value);
    }

    /// <summary>
    /// Walks the path the same way as WriteField; any missing step, null value or non-string result
    /// gives null.
    /// </summary>
    private static string ReadField(object row, string fieldName)
    {
        if (string.IsNullOrEmpty(fieldName))
            return null;

        object current = row;
        var parts = fieldName.Split('.');
        for (int i = 0; i < parts.Length - 1; i++)
        {
            var next = current.GetType().GetProperty(parts[i])?.GetValue(current);
            if (next == null) return null;
            current = next;
        }

        return current.GetType().GetProperty(parts[^1])?.GetValue(current) as string;
    }

    /// <summary>
    /// Splits text such as "Load(a, b)" into Method "Load" and Parameters ["a","b"]. Text before
    /// the first '(' is the name, and each comma ends a parameter. The ')' adds the last parameter
    /// only if it is non-empty and then stops, so anything after it is ignored. "Get()" gives no
    /// parameters, "Get(a,)" gives ["a"], and a string without '(' is all method name.
    /// </summary>
    private static MethodParse ParseMethod(string m)
    {
        System.Text.StringBuilder methodPart = new();
        List<string> parameters = [];
        bool isMethod = true;
        System.Text.StringBuilder param = new();

        foreach (var c in m)
        {
            if (isMethod)
            {
                if (c == '(')
                {
                    isMethod = false;
                    continue;
                }

                methodPart.Append(c);
            }
            else
            {
                if (c == ')')
                {
                    if (param.Length > 0)
                        parameters.Add(param.ToString());
                    break;
                }

                if (c == ',')
                {
                    parameters.Add(param.ToString());
                    param = new System.Text.StringBuilder();
                    continue;
                }

                param.Append(c);
            }
        }

        return new MethodParse
        {
            Method = methodPart.ToString().Trim(),
            Parameters = parameters.Select(p => p.Trim()).ToList()
        };
    }
}
