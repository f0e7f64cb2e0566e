namespace ElleLix.CloudHistorian.Contract
{
    /// <summary>
    /// The licence of a product: its type, serial number, name and version.
    /// </summary>
    public class LicensingResponse
    {
        public LicenseType LicenseType { get; set; }

        public string SerialNumber { get; set; }

        public string ProductName { get; set; }

        public string Version { get; set; }
    }
}
