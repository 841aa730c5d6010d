/*
 * Wraps a parameterless action as a WPF ICommand whose executability is fixed at construction; the
 * command parameter is ignored, and nothing in this class ever raises CanExecuteChanged.
 */
using System;
using System.Windows.Input;

namespace Drametix.GeODinXtn.AGP.UI
{
    public class CommandHandler : ICommand
    {
        private Action _action;

        private bool _canExecute;

        public CommandHandler(Action action, bool canExecute)
        {
            _action = action;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            _action();
        }
    }
}
