using System;
using System.Windows.Input;

namespace ComponentBuilder.WinUtils
{
    [Obsolete("Use SIMULTAN.UI.Controls.LCommand")]
    public class RelayCommand : ICommand
    {
        #region Fields

        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="RelayCommand"/>.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <exception cref="ArgumentNullException">If the execute argument is null.</exception>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // Rejecting a null action here lets Execute call it without a check.
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }

            this._execute = execute;
            // The predicate may be null.
            this._canExecute = canExecute;
        }

        #endregion // Constructors

        #region ICommand Members

        /// <summary>
        /// Defines the method that determines whether the command can execute in its current state.
        /// </summary>
        /// <param name="parameter">Data used by the command.  If the command does not require data to be passed, this object can be set to null.</param>
        /// <returns>true if this command can be executed; otherwise, false.</returns>
        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // A null predicate means the command can always execute.
            return this._canExecute == null || this._canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            this._execute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Subscribers are handed to WPF's CommandManager, which raises RequerySuggested on
            // input and focus changes, so bound controls re-query CanExecute without this class
            // ever raising the event itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        #endregion // ICommand Members
    }
}
