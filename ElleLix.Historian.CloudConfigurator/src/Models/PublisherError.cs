namespace ElleLix.Historian.CloudConfigurator.Models
{
    using System.Collections.Generic;
    using System.Windows.Input;

    /// <summary>
    /// An error to show: its title, its message and the actions offered (label and command), if any.
    /// </summary>
    public class PublisherError
    {
        public string ErrorTitle { get; set; }

        public string ErrorMessage { get; set; }

        public List<KeyValuePair<string, ICommand>> ErrorActions { get; set; }
    }
}
