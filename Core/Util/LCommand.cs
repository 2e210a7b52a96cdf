using System;
using System.Windows.Input;

namespace SIMULTAN.Util
{
    /// <summary>
    /// A command that runs a delegate. Whether it can run is asked from an optional predicate.
    /// </summary>
    public class LCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        /// <summary>
        /// Raised when <see cref="CanExecute"/> may return a different value. Subscribers are also
        /// attached to <see cref="CommandManager.RequerySuggested"/>, so bound controls re-query
        /// the command on input and focus changes.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                this.canExecuteChanged += value;
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                this.canExecuteChanged -= value;
                CommandManager.RequerySuggested -= value;
            }
        }
        private event EventHandler canExecuteChanged;

        /// <summary>
        /// Creates a new command
        /// </summary>
        /// <param name="execute">The action to run. May not be null</param>
        /// <param name="canExecute">Returns whether the command can run. Null means it always can</param>
        public LCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));

            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Returns whether the command can run with the given parameter
        /// </summary>
        /// <param name="parameter">The command parameter</param>
        /// <returns>True when no predicate was given or the predicate returns true</returns>
        public bool CanExecute(object parameter)
        {
            return this.canExecute == null || this.canExecute(parameter);
        }

        /// <summary>
        /// Runs the command
        /// </summary>
        /// <param name="parameter">The command parameter</param>
        public void Execute(object parameter)
        {
            this.execute(parameter);
        }

        /// <summary>
        /// Tells all subscribers that <see cref="CanExecute"/> has to be asked again
        /// </summary>
        public void RaiseExecuteChanged()
        {
            this.canExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
