namespace CynoLin.SettingsUI.Helpers
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// A command that hands its parameter to the delegates it was created with.
    /// </summary>
    /// <seealso cref="System.Windows.Input.ICommand" />
    public class RelayCommand : ICommand
    {
        /// <summary>
        /// Decides whether the command can run.
        /// </summary>
        private readonly Predicate<object> _canExecute;

        /// <summary>
        /// Runs the command.
        /// </summary>
        private readonly Action<object> _execute;

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand"/> class.
        /// </summary>
        /// <param name="canExecute">Decides whether the command can run.</param>
        /// <param name="execute">Runs the command.</param>
        public RelayCommand(Predicate<object> canExecute, Action<object> execute)
        {
            _canExecute = canExecute;
            _execute = execute;
        }

        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
