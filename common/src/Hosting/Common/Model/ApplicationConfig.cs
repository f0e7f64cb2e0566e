namespace Hosting.Common.Model
{
    /// <summary>One program the host starts: its path and arguments, the pipe name that identifies
    /// it, and what was published from where.</summary>
    public class ApplicationConfig
    {
        public string Path { get; set; }

        public string Arguments { get; set; }

        public string PipeName { get; set; }

        public RestartCriteria RestartCriteria { get; set; }

        public string ApplicationType { get; set; }

        public string PublishedFrom { get; set; }

        public int InstanceId { get; set; }
    }
}
