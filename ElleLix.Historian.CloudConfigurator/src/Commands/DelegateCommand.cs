namespace ElleLix.Historian.CloudConfigurator.Commands
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// A command that runs the given action with its parameter of type T; it can always execute.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;

        public DelegateCommand(Action<T> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => this.execute((T)parameter);
    }
}
