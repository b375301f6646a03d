/*
 * Makes a grid column use an auto-suggest text editor whose suggestion list is a fixed list, a
 * binding, or the result of a method run for the row being edited. OnLoaded places a fixed or
 * bound list on the shared settings and hooks the view's ShownEditor event. On the method path,
 * each shown editor gets its own list from that row.
 */
using System.Collections;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using Calteto.UI.Tools;
using System.Windows;
using System.Windows.Data;

namespace DorriRio.Controls;

// Text entry with inline suggestions
public class GridViewSuggestColumn : GridColumn
{
    /// <summary>
    /// Applied only when no binding and no method is set.
    /// </summary>
    public static readonly DependencyProperty ItemsSourceProperty
        = DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(GridViewSuggestColumn));


    public static readonly DependencyProperty ItemsSourceBindingProperty
        = DependencyProperty.Register(nameof(ItemsSourceBinding), typeof(Binding), typeof(GridViewSuggestColumn));

    public static readonly DependencyProperty ItemsSourceMethodProperty
        = DependencyProperty.Register(nameof(ItemsSourceMethod), typeof(string), typeof(GridViewSuggestColumn));


    /// <summary>
    /// One settings object serves every cell of the column; OnLoaded fills its list.
    /// </summary>
    private readonly AutoSuggestEditSettings _settings = new()
    {
        ImmediatePopup = true
    };

    public GridViewSuggestColumn()
    {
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

    /// <summary>
    /// When both a fixed list and a method are given, the fixed list is not applied, so the method
    /// decides each row's list.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // A binding wins over a fixed list; a method defers to the per-row hook below
        if (ItemsSourceBinding != null)
            BindingOperations.SetBinding(_settings,
                AutoSuggestEditSettings.ItemsSourceProperty, ItemsSourceBinding);
        else if (ItemsSource != null && string.IsNullOrWhiteSpace(ItemsSourceMethod))
            _settings.ItemsSource = ItemsSource;

        // The handler is hooked only when the view already exists at load; removing it before
        // adding keeps a single subscription if Loaded fires again.
        if (View is GridViewBase view)
        {
            view.ShownEditor -= OnShownEditor;
            view.ShownEditor += OnShownEditor;
        }
    }

    /// <summary>
    /// Acts only for this column when no binding is set and a method is given, so a binding
    /// overrides the method here just as it does in OnLoaded.
    /// </summary>
    private void OnShownEditor(object sender, EditorEventArgs e)
    {
        if (e.Column != this || ItemsSourceBinding != null || string.IsNullOrWhiteSpace(ItemsSourceMethod))
            return;
        if (e.Editor is not AutoSuggestEdit edit)
            return;
        if (sender is not GridViewBase view || view.DataControl is not GridControl grid)
            return;
        var row = grid.GetRow(e.RowHandle);
        if (row == null || grid.DataContext == null)
            return;

        // The method is run against the grid's DataContext and the row. A result that is not an
        // IEnumerable, including null, leaves the editor's list unchanged, and a list result is
        // assigned as is, without copying.
        var ret = ParseMethod(ItemsSourceMethod).Invoke(grid.DataContext, row);
        if (ret is not IEnumerable items)
            return;

        edit.ItemsSource = items;
    }

    /// <summary>
    /// Text before the first '(' becomes the method name, and comma-separated text inside the
    /// parentheses becomes the trimmed parameters, so "Load(a, b)" gives "Load" and ["a","b"]. The
    /// ')' ends parsing, an empty last parameter before it is dropped, and text with no '(' is all
    /// name.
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
                    param = new();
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
