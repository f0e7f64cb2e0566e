namespace ElleLix.Historian.InTouchTagImport.IDASConfiguration
{
    using System;
    using System.Collections.ObjectModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Contains the IO driver information
    /// </summary>
    [Serializable]
    [XmlType]
    public class IODriverInfo : IODriverInfoBase
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="IODriverInfo"/> class.
        /// </summary>
        public IODriverInfo()
        {
            // Created here for the same reason: XmlSerializer fills this get-only collection in
            // place.
            this.IOServers = new Collection<IOServerInfo>();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether to handle late packets
        /// </summary>
        [XmlElement("latePacketsHandling", Order = 7)]
        public bool LatePacketsHandling { get; set; }

        /// <summary>
        /// Gets or sets SL TimeSyncInterval
        /// </summary>
        [XmlElement("suiteLinkTimeSyncInterval", Order = 12)]
        public int SuiteLinkTimeSyncInterval { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to synchronize the time stamp with Prime/Green/Box
        /// </summary>
        [XmlElement("syncTime", Order = 13)]
        public bool SyncTime { get; set; }

        /// <summary>
        /// Each element member carries an Order. XmlSerializer rejects a type that sets Order on
        /// some elements but not others, so a new element needs one too.
        /// </summary>
        [XmlElement("sysPerformanceTagsMode", Order = 14)]
        public bool SysPerformanceTagsMode { get; set; }

        /// <summary>
        /// Gets an IOServerInfo collection
        /// </summary>
        [XmlElement("ioServer", Order = 99)]
        public Collection<IOServerInfo> IOServers { get; private set; }
        #endregion
    }
}
