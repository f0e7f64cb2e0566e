using ElleLix;
using ElleLix.CloudHistorian.Contract;

namespace cyveNor
{
    /// <summary>
    /// Reports the historian product's name and version along with the shared licence and machine
    /// entries.
    /// </summary>
    public class HistorianStatistics : IPublisherStatistics
    {
        /// <summary>
        /// Get the statistics.
        /// </summary>
        /// <returns>The method returns the list of datasource statistics</returns>
        public System.Collections.Generic.ICollection<StatisticsValue> GetStatistics()
        {
            return PublisherStatisticsCommon.GetStatistics(Constants.HistorianUpgradeCode);
        }
    }
}
