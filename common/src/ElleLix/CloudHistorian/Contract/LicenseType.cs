namespace ElleLix.CloudHistorian.Contract
{
    /// <summary>
    /// The kind of licence: Unknown when none is found, else the kind the licence file names.
    /// </summary>
    public enum LicenseType
    {
        Unknown,
        SiteLevel,
        NodeLevel,
    }
}
