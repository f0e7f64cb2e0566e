namespace cyveNor
{
    /// <summary>
    /// Holds the upgrade codes passed to ExtractProductInfo to look up each product's name and
    /// version.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The upgrade code of the application whose version is to be checked.
        /// </summary>
        public static readonly string InTouchUpgradeCode = "{7F57F728-B11A-44D8-B095-B989DA2FD4F2}";

        /// <summary>
        /// The upgrade code of the application whose version is to be checked.
        /// </summary>
        public static readonly string HistorianUpgradeCode = "{EF34E5A3-960E-4BBD-A852-07131AB9BB7B}";
    }
}
