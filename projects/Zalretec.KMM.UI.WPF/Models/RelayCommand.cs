/*
 * ICommand that hands Execute and CanExecute to delegates supplied by the caller.
 * CanExecuteChanged is routed to CommandManager.RequerySuggested, so WPF re-queries CanExecute on
 * its own triggers, such as input and focus changes.
 */
using System;
using System.Windows.Input;

namespace Zalretec.KMM.UI.WPF.Models
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _Execute;
        private readonly Predicate<object> _CanExecute;

        public event EventHandler CanExecuteChanged {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public RelayCommand(Action<object> execute) : this(execute, null) {
            _Execute = execute;
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute) {
            this._Execute = execute ?? throw new ArgumentNullException("execute");
            this._CanExecute = canExecute;
        }

        public bool CanExecute(object parameter) {
            // A null predicate means the command is always enabled.
            return _CanExecute == null || _CanExecute(parameter);
        }

        public void Execute(object parameter) {
            _Execute(parameter);
        }
    }
}
