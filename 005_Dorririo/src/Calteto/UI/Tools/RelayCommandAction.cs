/*
 * Wraps an Action as an ICommand for bindings; every Execute runs the action and ignores the
 * parameter.
 */
using System;
using System.Windows.Input;

namespace Calteto.UI.Tools
{
    /// <summary>An ICommand that runs an Action; it can always execute.</summary>
    public class RelayCommandAction : ICommand
    {
        private readonly Action _execute;

        public RelayCommandAction(Action execute)
        {
            // A null action is rejected at construction, so Execute never meets a null delegate.
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler? CanExecuteChanged
        {
            // Handlers are dropped, since CanExecute never changes and there is nothing to raise.
            add { }
            remove { }
        }

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter) => _execute();
    }
}
