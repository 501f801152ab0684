using System;
using System.Windows.Input;

namespace Zalretec.FCEditor.ViewModels
{
    /// <summary>
    /// A command that runs the given actions.
    /// </summary>
    public class MyCommand : ICommand
    {
        #region Fields

        private readonly Action<object> _Execute;
        /// <summary>
        /// Null means the command is always enabled; CanExecute then returns true without calling
        /// anything.
        /// </summary>
        private readonly Predicate<object> _CanExecute;

        #endregion Fields

        /// <summary>
        /// Creates a command that can always run.
        /// </summary>
        /// <param name="execute">What the command does.</param>
        public MyCommand(Action<object> execute) : this(execute, null)
        {
        }

        /// <summary>
        /// Creates a command that can run when <paramref name="canExecute"/> says so.
        /// </summary>
        /// <param name="execute">What the command does.</param>
        /// <param name="canExecute">Whether the command can run.</param>
        public MyCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _Execute = execute;
            _CanExecute = canExecute;
        }

        /// <inheritdoc/>
        public event EventHandler CanExecuteChanged
        {
            // Forwarded to CommandManager.RequerySuggested, so WPF re-evaluates CanExecute on its
            // own triggers such as focus or input; this class never raises the event itself.
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <inheritdoc/>
        public bool CanExecute(object parameter) => _CanExecute == null || _CanExecute(parameter);

        /// <inheritdoc/>
        public void Execute(object parameter) => _Execute(parameter);
    }
}
