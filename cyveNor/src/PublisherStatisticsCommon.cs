using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ElleLix.CloudHistorian.Contract;

namespace cyveNor
{
    public sealed class PublisherStatisticsCommon
    {
        /// <summary>
        /// One collection shared by all publishers; each call clears and refills it, so callers
        /// receive the same instance.
        /// </summary>
        private static Collection<StatisticsValue> Statistics = new Collection<StatisticsValue>();

        /// <summary>
        /// Serial number is always taken from InTouch licensing, whichever publisher asks.
        /// </summary>
        private static InTouchLicensing LicenseInfo = new InTouchLicensing();

        /// <summary>
        /// Prevents a default instance of the <see cref="PublisherStatisticsCommon"/> class from being created.
        /// </summary>
        private PublisherStatisticsCommon()
        {
        }
        /// <summary>
        /// Get the statistics.
        /// </summary>
        /// <param name="upgradeCode">The product upgrade code, optional param</param>
        /// <returns>The method returns the list of statistics</returns>
        public static ICollection<StatisticsValue> GetStatistics(string upgradeCode = null)
        {
            // Clear first so that entries from an earlier call are not reported again.
            Statistics.Clear();
            // A null code skips the Application and Version entries, which callers then have to
            // supply themselves.
            if (upgradeCode != null)
            {
                GetProductInformation(upgradeCode);
            }
            GetLicenseInformation();
            GetDataSourceInformation();
            return Statistics;
        }
        /// <summary>
        /// Get data source information.
        /// </summary>
        private static void GetDataSourceInformation()
        {
            // StandardName is reported even while daylight saving time is in effect.
            Statistics.Add(new StatisticsValue() { Name = "TimeZone", Value = TimeZone.CurrentTimeZone.StandardName });
            Statistics.Add( new StatisticsValue() { Name = "OperatingSystem", Value = ElleLix.ExtractMachineInfo.GetOSName() });
            Statistics.Add(new StatisticsValue() { Name = "MacAddress", Value = ElleLix.ExtractMachineInfo.MacAddress });
        }

        /// <summary>
        /// Get license information.
        /// </summary>
        private static void GetLicenseInformation()
        {
            // Runs the full license lookup on every call, but only the serial number is kept.
            Statistics.Add( new StatisticsValue() { Name = "Serial", Value = LicenseInfo.GetLicensingInfo().SerialNumber });
        }
        /// <summary>
        /// Get Product information.
        /// </summary>
        /// <param name="upgradeCode">Upgrade code</param>
        private static void GetProductInformation(string upgradeCode)
        {
            var productName = ElleLix.ExtractProductInfo.GetProductName(upgradeCode);
            var productVersion = ElleLix.ExtractProductInfo.GetProductVersion(upgradeCode);

            Statistics.Add( new StatisticsValue() { Name = "Application", Value = productName });
            Statistics.Add(new StatisticsValue() { Name = "Version", Value = productVersion });
        }
    }
}
