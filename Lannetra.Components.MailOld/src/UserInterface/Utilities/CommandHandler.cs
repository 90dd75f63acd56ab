using System;
using System.Windows.Input;

namespace Lannetra.Components.MailOld.UserInterface.Utilities
{
    /// <summary>
    /// Command that runs its action with the command parameter; canExecute is fixed.
    /// </summary>
    public class CommandHandler : ICommand
    {
        private readonly Action<object> _action;
        private readonly bool _canExecute;

        public CommandHandler(Action<object> action, bool canExecute)
        {
            _action = action;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => _canExecute;

        public void Execute(object parameter) => _action(parameter);
    }
}
