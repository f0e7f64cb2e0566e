namespace ElleLix.CloudHistorian.Contract
{
    /// <summary>
    /// One named statistics entry a publisher reports.
    /// </summary>
    public class StatisticsValue
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
