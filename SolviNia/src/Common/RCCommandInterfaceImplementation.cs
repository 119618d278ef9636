using System;
using System.Windows.Input;

namespace SolviNia.Common
{
    /// <summary>
    /// A command that runs its action with the command's parameter; it can always run.
    /// </summary>
    public class RCCommandInterfaceImplementation : ICommand
    {
        private readonly Action<object> _execute;

        public RCCommandInterfaceImplementation(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
