/*
 * Attached boolean properties that change keyboard handling on a DevExpress TableView. A change to
 * either property runs one shared hookup step, which keeps a single PreviewKeyDown handler
 * attached while either flag is true. The handler ignores keys while a cell editor is open.
 * Otherwise Enter moves to the next cell when EnterMovesRight is set, and Enter, Up or Down set
 * the editor show mode to MouseDown when SuppressVerticalEdit is set.
 */
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Grid;

namespace DorriRio;

public static class GridKeyboardBehaviors
{
    public static readonly DependencyProperty SuppressVerticalEditProperty =
        DependencyProperty.RegisterAttached(
            "SuppressVerticalEdit",
            typeof(bool),
            typeof(GridKeyboardBehaviors),
            new PropertyMetadata(false, OnSuppressChanged));

    public static void SetSuppressVerticalEdit(DependencyObject element, bool value) =>
        element.SetValue(SuppressVerticalEditProperty, value);

    public static bool GetSuppressVerticalEdit(DependencyObject element) =>
        (bool)element.GetValue(SuppressVerticalEditProperty);

    public static readonly DependencyProperty EnterMovesRightProperty =
        DependencyProperty.RegisterAttached(
            "EnterMovesRight",
            typeof(bool),
            typeof(GridKeyboardBehaviors),
            new PropertyMetadata(false, OnEnterChanged));

    public static void SetEnterMovesRight(DependencyObject element, bool value) =>
        element.SetValue(EnterMovesRightProperty, value);

    public static bool GetEnterMovesRight(DependencyObject element) =>
        (bool)element.GetValue(EnterMovesRightProperty);

    private static void OnSuppressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not TableView v) return;
        // Detaching first keeps the handler attached at most once, however often the flags change;
        // with both flags false it stays detached.
        v.PreviewKeyDown -= OnPreviewKeyDown;
        if (GetSuppressVerticalEdit(v) || GetEnterMovesRight(v))
            v.PreviewKeyDown += OnPreviewKeyDown;
    }

    /// <summary>
    /// Both properties share one hookup rule, so either change rechecks both flags.
    /// </summary>
    private static void OnEnterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
        OnSuppressChanged(d, e);

    private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (sender is not TableView view || view.IsEditing) return;

        // Enter → move right
        if (GetEnterMovesRight(view) && e.Key == Key.Enter)
        {
            view.MoveNextCell();
            // Marking Enter handled stops the view's own processing of it and skips the suppress
            // check below.
            e.Handled = true;
            return;
        }

        // Enter / Up / Down → open the inline editor only on mouse down
        if (GetSuppressVerticalEdit(view) &&
            (e.Key == Key.Enter || e.Key == Key.Up || e.Key == Key.Down))
        {
            // The key is left unhandled, so the view still processes it, and nothing here restores
            // the earlier mode.
            view.EditorShowMode = DevExpress.Xpf.Core.EditorShowMode.MouseDown;
        }
    }
}
