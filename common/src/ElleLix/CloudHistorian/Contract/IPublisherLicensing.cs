namespace ElleLix.CloudHistorian.Contract
{
    /// <summary>
    /// Gives the licence a publisher's product runs under.
    /// </summary>
    public interface IPublisherLicensing
    {
        LicensingResponse GetLicensingInfo();
    }
}
