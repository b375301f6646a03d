/*
 * Lets any UIElement run a command on Enter or F2. Setting either attached command subscribes one
 * shared KeyDown handler. That handler looks up, on the sender, the command mapped to the pressed
 * key and runs it when it can execute.
 */
using System.Windows;
using System.Windows.Input;

namespace Calteto.UI.Tools;

/// <summary>
/// Attached commands for a list: EnterCommand runs on Enter, BeginEditCommand on F2. Keys already handled by an
/// editor inside the list are left alone.
/// </summary>
public static class KeyBinder
{
    public static readonly DependencyProperty EnterCommandProperty = DependencyProperty.RegisterAttached("EnterCommand",
        typeof(ICommand), typeof(KeyBinder), new PropertyMetadata(null, CommandChanged));

    public static ICommand GetEnterCommand(DependencyObject d) => (ICommand)d.GetValue(EnterCommandProperty);
    public static void SetEnterCommand(DependencyObject d, ICommand value) => d.SetValue(EnterCommandProperty, value);

    public static readonly DependencyProperty BeginEditCommandProperty = DependencyProperty.RegisterAttached("BeginEditCommand",
        typeof(ICommand), typeof(KeyBinder), new PropertyMetadata(null, CommandChanged));

    public static ICommand GetBeginEditCommand(DependencyObject d) => (ICommand)d.GetValue(BeginEditCommandProperty);
    public static void SetBeginEditCommand(DependencyObject d, ICommand value) => d.SetValue(BeginEditCommandProperty, value);

    static void CommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Setting a command back to null leaves the handler subscribed; it then finds null and
        // does nothing.
        if (d is UIElement element)
        {
            // Removing before adding keeps exactly one subscription when both commands are set, or
            // one is set again, so a key never runs its command twice.
            element.KeyDown -= OnKeyDown;
            element.KeyDown += OnKeyDown;
        }
    }

    static void OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Handled || sender is not DependencyObject d)
            return;
        // Only Enter and F2 map to a command; any other key, or a key whose command is unset,
        // gives null and falls through.
        var command = e.Key switch
        {
            Key.Enter => GetEnterCommand(d),
            Key.F2 => GetBeginEditCommand(d),
            _ => null
        };
        // Commands get a null parameter. The key is marked handled only when a command ran, so a
        // disabled command lets the key bubble on to parent handlers.
        if (command?.CanExecute(null) == true)
        {
            command.Execute(null);
            e.Handled = true;
        }
    }
}
