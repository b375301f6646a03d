/*
 * Command that passes its parameter to a delegate. CanExecute always returns true, so the change
 * event keeps no handlers and is never raised.
 */
using System;
using System.Windows.Input;

namespace DorriRio.Bids
{
    public class ParameterCommand : ICommand
    {
        Action<object> _execute;
        public event EventHandler CanExecuteChanged
		{ add { } remove { } }
		public ParameterCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute?.Invoke(parameter);
        }
    }
}
