namespace ElleLix.Historian.CloudConfigurator.Models
{
    /// <summary>
    /// What the configurator was started for: register only, publish an InTouch application, or
    /// import from a file; Unknown is taken as InTouch.
    /// </summary>
    public enum PublisherType
    {
        Unknown,
        InTouch,
        ImportMode,
        RegisterMode,
    }
}
