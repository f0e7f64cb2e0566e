/*
 * Builds the statistics list for an Excel import source: it takes the shared serial, time zone,
 * operating system and MAC address entries, then sets or appends fixed Application and Version
 * entries.
 */
using System;
using System.Linq;
using ElleLix;
using ElleLix.CloudHistorian.Contract;

namespace cyveNor
{
    public class ExcelStatistics : IPublisherStatistics
    {
        /// <summary>
        /// Get the statistics.
        /// </summary>
        /// <returns>The method returns the list of datasource statistics</returns>
        public System.Collections.Generic.ICollection<StatisticsValue> GetStatistics()
        {
            // No upgrade code is passed, so the common list has no Application or Version entries
            // and both are appended below.
            var statistics = PublisherStatisticsCommon.GetStatistics();
            // The name match ignores case, so an existing entry is updated in place instead of
            // duplicated.
            StatisticsValue statisticsApplication = statistics.Where(x => x.Name.Equals("Application", StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
            if (statisticsApplication != null)
            {
                statisticsApplication.Value = "Excel Import";
            }
            else
            {
                statistics.Add(new StatisticsValue() { Name = "Application", Value = "Excel Import" });
            }

            StatisticsValue statisticsVersion = statistics.Where(x => x.Name.Equals("Version", StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
            if (statisticsVersion != null)
            {
                statisticsVersion.Value = "0";
            }
            else
            {
                statistics.Add(new StatisticsValue() { Name = "Version", Value = "0" });
            }
            return statistics;
        }
    }
}
