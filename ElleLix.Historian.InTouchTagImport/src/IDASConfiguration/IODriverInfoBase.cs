namespace ElleLix.Historian.InTouchTagImport.IDASConfiguration
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Contains the IO driver information
    /// </summary>
    [Serializable]
    [XmlType]
    public class IODriverInfoBase
    {
        #region Properties
        /// <summary>
        /// Gets or sets AutonomousStartTimeout
        /// </summary>
        [XmlElement("autonomousStartupTimeout", Order = 1)]
        public int AutonomousStartupTimeout { get; set; }

        /// <summary>
        /// Gets or sets connection timeout
        /// </summary>
        [XmlElement("connectionTimeout", Order = 2)]
        public int ConnectionTimeout { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to disable Forwarding
        /// </summary>
        [XmlElement("disableForwarding", Order = 3)]
        public bool DisableForwarding { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to Disconnect Wait
        /// </summary>
        [XmlElement("disconnectWait", Order = 4)]
        public bool DisconnectWait { get; set; }

        /// <summary>
        /// Gets or sets BufferMemory
        /// </summary>
        [XmlElement("bufferMemory", Order = 5)]
        public int BufferMemory { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to enable Autonomous operation
        /// </summary>
        [XmlElement("isMarkedForAutonomousStartup", Order = 6)]
        public bool IsMarkedForAutonomousStartup { get; set; }

        /// <summary>
        /// Gets or sets MinMBThreshold
        /// </summary>
        [XmlElement("storeForwardThreshold", Order = 8)]
        public int MinMBThreshold { get; set; }

        /// <summary>
        /// Gets or sets the name of the IOdriver
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets Servername
        /// </summary>
        [XmlElement("serverName", Order = 9)]
        public string ServerName { get; set; }

        /// <summary>
        /// Gets or sets StoreForward Duration
        /// </summary>
        [XmlElement("storeForwardDuration", Order = 10)]
        public int StoreForwardDuration { get; set; }

        /// <summary>
        /// Gets or sets StoreForward Path
        /// </summary>
        [XmlElement("storeForwardPath", Order = 11)]
        public string StoreForwardPath { get; set; }

        /// <summary>
        /// Gets or sets TCP Port
        /// </summary>
        [XmlElement("tcpPort", Order = 12)]
        public int TCPPort { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether Compression is enabled
        /// </summary>
        [XmlElement("enableCompression", Order = 13)]
        public bool EnableCompression { get; set; }
        
        /// <summary>
        /// Gets or sets Bandwidth
        /// </summary>
        [XmlElement("bandwidth", Order = 14)]
        public int Bandwidth { get; set; }
        #endregion
    }
}
