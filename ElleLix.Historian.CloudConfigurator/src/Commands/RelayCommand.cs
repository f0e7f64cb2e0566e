namespace ElleLix.Historian.CloudConfigurator.Commands
{
    using System;

    /// <summary>
    /// A command that runs the given action; it can always execute.
    /// </summary>
    public class RelayCommand : DelegateCommand<object>
    {
        public RelayCommand(Action<object> execute)
            : base(execute)
        {
        }
    }
}
