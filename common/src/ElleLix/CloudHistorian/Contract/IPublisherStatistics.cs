namespace ElleLix.CloudHistorian.Contract
{
    using System.Collections.Generic;

    /// <summary>
    /// A statistics plug-in the publisher loads by its "assembly;type" string.
    /// </summary>
    public interface IPublisherStatistics
    {
        ICollection<StatisticsValue> GetStatistics();
    }
}
