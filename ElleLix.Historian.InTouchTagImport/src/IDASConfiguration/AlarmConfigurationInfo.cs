namespace ElleLix.Historian.InTouchTagImport.IDASConfiguration
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Class to define IDAS alarmConfiguration information
    /// </summary>
    [Serializable]
    [XmlType("alarmConfiguration")]
    public class AlarmConfigurationInfo
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmConfigurationInfo"/> class.
        /// </summary>
        public AlarmConfigurationInfo()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets IODriverInfo
        /// </summary>
        [XmlElement("HistorianConnectionInfo", Order = 97)]
        public IODriverInfoBase HistorianConnectionInfo { get; set; }

        /// <summary>
        /// Gets or sets ServerConfiguration
        /// </summary>
        [XmlAttribute("details")]
        public string ServerConfiguration { get; set; }

        /// <summary>
        /// Gets or sets AlarmQuery
        /// </summary>
        [XmlAttribute("alarmquery")]
        public string AlarmQuery { get; set; }

        /// <summary>
        /// Gets or sets SeverityMapping
        /// </summary>
        [XmlElement("SeverityMapping", Order = 98)]
        public SeverityMapping SeverityMapping { get; set; }

        /// <summary>
        /// Gets or sets TagAffix
        /// </summary>
        [XmlElement("TagAffix", Order = 99)]
        public TagAffix TagAffix { get; set; }

        #endregion
    }
}
