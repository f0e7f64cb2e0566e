namespace ElleLix.Historian.CloudConfigurator.Models
{
    /// <summary>
    /// The subscription the registration page reports; None until it has been read.
    /// </summary>
    public enum SubscriptionType
    {
        None,
        Basic,
        Trial,
        Paid,
        Standard,
        Professional,
        Premium,
    }
}
