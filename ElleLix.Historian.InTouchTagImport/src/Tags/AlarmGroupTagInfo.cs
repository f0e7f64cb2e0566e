namespace ElleLix.Historian.InTouchTagImport.Tags
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Contains the information of a AlarmGroup Tag. Only InitValue is captured
    /// </summary>
    [Serializable]
    [XmlType]
    internal class AlarmGroupTagInfo : TagInfo
    {
        /// <summary>
        /// AlarmGroupLevelField
        /// </summary>
        private int alarmGroupLevelField;

        /// <summary>
        /// Reads the level as an int at the mapped start index. The key "AlarmGroupLevelField" must
        /// be in the map, or a KeyNotFoundException is thrown.
        /// </summary>
        public AlarmGroupTagInfo(byte[] tagBuffer, Dictionary<string, FieldMap> fieldMap)
            : base(tagBuffer, fieldMap)
        {
            var section = fieldMap["AlarmGroupLevelField"];
            this.alarmGroupLevelField = Extensions.GetData<int>(tagBuffer, section.Type, section.StartIndex);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmGroupTagInfo"/> class.
        /// </summary>
        private AlarmGroupTagInfo() { }

        /// <summary>
        /// Gets or sets the InitValue
        /// </summary>
        [XmlElement("initValue")]
        public int InitValue
        {
            get { return this.alarmGroupLevelField; }
            set { this.alarmGroupLevelField = value; }
        }
    }
}
