using System;
using System.Windows.Input;

namespace LannoTia.Utils
{
    /// <summary>
    /// A command whose sole purpose is to 
    /// relay its functionality to other
    /// objects by invoking delegates. The
    /// default return value for the CanExecute
    /// method is 'true'.
    /// </summary>
    /// <see cref="https://msdn.microsoft.com/en-us/magazine/dd419663.aspx"/>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;
        
        /// <summary>
        /// Creates a new command that can always execute.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        public RelayCommand(Action<object> execute) : this(execute, null) { }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // Rejecting a null action here makes a missing handler fail at construction rather
            // than later at Execute.
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Determines whether the specified action can be performed.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <returns><c>true</c> if the specified action can be performed; otherwise, <c>false</c>.</returns>
        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameters)
        {
            // A null predicate means the command is always enabled, whatever parameter is passed.
            return _canExecute == null || _canExecute(parameters);
        }

        /// <summary>
        /// Occurs when changes occur that affect whether
        /// or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Forwarding to CommandManager means WPF re-queries CanExecute on input and focus
            // changes, so this class never raises the event itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Executes the specified action.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public void Execute(object parameters)
        {
            // CanExecute is not checked again here, so a direct caller can run the action while
            // disabled.
            _execute(parameters);
        }
    }
}
