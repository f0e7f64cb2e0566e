namespace ElleLix.Historian.InTouchTagImport.IDASConfiguration
{
    using System;
    using System.Collections.ObjectModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Class to define IDAS Configuration info
    /// </summary>
    [Serializable]
    [XmlType("idasConfiguration")]
    public class IDASConfigurationInfo
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="IDASConfigurationInfo"/> class.
        /// </summary>
        public IDASConfigurationInfo()
        {
            // The setter is private, so the collection must exist here. XmlSerializer adds
            // ioDriver elements to this instance when deserializing. Order 99 writes them after
            // the other ordered elements.
            this.IODrivers = new Collection<IODriverInfo>();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets an IODriverInfo collection
        /// </summary>
        [XmlElement("ioDriver", Order = 99)]
        public Collection<IODriverInfo> IODrivers { get; private set; }

        /// <summary>
        /// Gets or sets ServerConfiguration
        /// </summary>
        [XmlAttribute("details")]
        public string ServerConfiguration { get; set; }

        #endregion
    }
}
