// Stand-in for the maker's ASTUIExtendAPI library: the command that the view-models hand to the views.
using System;
using System.Windows.Input;

namespace ASTUIExtendAPI.MVVM
{
    /// <summary>
    /// Runs an action; WPF asks canExecute again whenever it re-queries its commands.
    /// </summary>
    public class CommandBase : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public CommandBase(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return (_canExecute == null) || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
