namespace ElleLix.Historian.InTouchTagImport.Tags
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;

    /// <summary>
    /// Contains all discrete const tag info
    /// </summary>
    [Serializable]
    [XmlType]
    internal class DiscreteConstTagInfo : TagInfo
    {
        /// <summary>
        /// InitValueField
        /// </summary>
        private bool initValueField;

        /// <summary>
        /// Initializes a new instance of the DiscreteConstTagInfo class
        /// </summary>
        /// <param name="tagBuffer">Tag buffer data</param>
        /// <param name="fieldMap">Fields map</param>
        public DiscreteConstTagInfo(byte[] tagBuffer, Dictionary<string, FieldMap> fieldMap)
            : base(tagBuffer, fieldMap)
        {
            // The initial value is the lowest bit of the first byte in the mapped section. A
            // section length of 0 yields an empty BitArray, and indexing it throws.
            var section = fieldMap["DiscreteConstTagInfo-InitValueField"];
            this.initValueField = new BitArray(tagBuffer.Skip(section.StartIndex).Take(section.Length).ToArray())[0];
        }

        /// <summary>
        /// Gets or sets InitValue
        /// </summary>
        [XmlElement("initValue")]
        public bool InitValue
        {
            get { return this.initValueField; }
            set { this.initValueField = value; }
        }

        /// <summary>
        /// Fills TagConfigurationInfo with the basic tag attributes common for all tag
        /// </summary>
        internal override void FillTagConfigurationInfo()
        {
            base.FillTagConfigurationInfo();
            // Set after the base fill so that the discrete type wins.
            this.ConfigurationInfo.TagType = (short)Constants.TagType.Discrete;
        }
    }
}
