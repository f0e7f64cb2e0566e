namespace Hosting.Common.Model
{
    using System.Collections.ObjectModel;

    /// <summary>The hosting settings: every program the host starts.</summary>
    public class StartupConfig
    {
        public StartupConfig(ReadOnlyCollection<ApplicationConfig> applications)
        {
            this.Applications = applications;
        }

        public ReadOnlyCollection<ApplicationConfig> Applications { get; }
    }
}
