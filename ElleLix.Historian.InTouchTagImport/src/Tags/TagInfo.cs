namespace ElleLix.Historian.InTouchTagImport.Tags
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using ElleLix.Historian.InTouchTagImport.IDASConfiguration;

    /// <summary>
    /// internal base class for Tag types
    /// </summary>
    internal abstract class TagInfo
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="TagInfo"/> class.
        /// </summary>
        protected TagInfo()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TagInfo"/> class.
        /// </summary>
        /// <param name="tagBuffer">byte array buffer of one full tag record</param>
        /// <param name="fieldMap">Map of the binary tag tree on file</param>
        protected TagInfo(Byte[] tagBuffer, Dictionary<string, FieldMap> fieldMap)
        {
            // Every key used below must be in the map, or the indexer throws KeyNotFoundException.
            // Field type, offset and length come from the map, not from this class.
            FieldMap field;

            field = fieldMap["Name"];
            this.Name = tagBuffer.GetData<String>(field.Type, field.StartIndex, field.Length);

            field = fieldMap["Description"];
            this.Description = tagBuffer.GetData<String>(field.Type, field.StartIndex, field.Length);

            field = fieldMap["TagType"];
            this.Type = tagBuffer.GetData<Int16>(field.Type, field.StartIndex);

            field = fieldMap["TagIOType"];
            this.IOType = tagBuffer.GetData<Int16>(field.Type, field.StartIndex);

            field = fieldMap["Group"];
            this.Group = tagBuffer.GetData<Int32>(field.Type, field.StartIndex);
                        
            field = fieldMap["CardinalValue1"];
            // BitArray indexes from bit 0 of the least significant byte, so index n is bit n of
            // the value. A value of 3 sets IsValid and IsModified.
            BitArray cardinalValue1 = new BitArray(BitConverter.GetBytes(tagBuffer.GetData<Int32>(field.Type, field.StartIndex)));
            this.IsValid = cardinalValue1[0];
            this.IsModified = cardinalValue1[1];
            this.UseCountRead = cardinalValue1[2];
            this.UseCountWrite = cardinalValue1[3];
            this.UseCountAlmInfo = cardinalValue1[4];

            field = fieldMap["CardinalValue2"];
            // Same bit order as above: a value of 1 sets IsLogged only.
            BitArray cardinalValue2 = new BitArray(BitConverter.GetBytes(tagBuffer.GetData<Int32>(field.Type, field.StartIndex)));
            this.IsLogged = cardinalValue2[0];
            this.UseTagAsItem = cardinalValue2[1];
            this.Eventlogged = cardinalValue2[2];
            this.AlarmParmsSaved = cardinalValue2[3];
            this.CurrentValueSaved = cardinalValue2[4];
          
            field = fieldMap["EventLoggingPriority"];
            this.EventLoggingPriority = tagBuffer.GetData<Int32>(field.Type, field.StartIndex);

            field = fieldMap["AlmDevDeadband"];
            this.AlmDevDeadband = tagBuffer.GetData<float>(field.Type, field.StartIndex);

            field = fieldMap["MinorDev"];
            this.MinorDev = tagBuffer.GetData<float>(field.Type, field.StartIndex);

            field = fieldMap["MajorDev"];
            this.MajorDev = tagBuffer.GetData<float>(field.Type, field.StartIndex);

            this.Edited = "I";

            field = fieldMap["Udt"];
            // Only the first four bytes are compared against a fixed marker. The field length must
            // be at least four, or the indexing below throws IndexOutOfRangeException.
            Byte[] instance = tagBuffer.Skip(field.StartIndex).Take(field.Length).ToArray();
            this.UDT = (instance[0] == Constants.UDT_35) && (instance[1] == Constants.UDT_12) && (instance[2] == Constants.UDT_CD) && (instance[3] == Constants.UDT_AB);

            this.Source = 0;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether the Tag's Alarm Settings are Saved
        /// </summary>
        internal bool AlarmParmsSaved { get; set; }

        /// <summary>
        /// Gets or sets the Alarm Deadband
        /// </summary>
        internal float AlmDevDeadband { get; set; }

        /// <summary>
        /// Gets or sets the Alarm Comment
        /// </summary>
        internal string AlmComment { get; set; }

        /// <summary>
        /// Gets or sets the Tag Access Name
        /// </summary>
        internal string AccessName { get; set; }

        /// <summary>
        /// Gets or sets the Tag Configuration Information
        /// </summary>
        internal TagConfigurationInfo ConfigurationInfo { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Tag is being edited
        /// </summary>
        internal bool CurrentEditor { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Tag's current value is Saved
        /// </summary>
        internal bool CurrentValueSaved { get; set; }

        /// <summary>
        /// Gets or sets the description of the Tag
        /// </summary>
        internal string Description { get; set; }

        // Flag to track if the Tag record has been edited

        /// <summary>
        /// Gets or sets the Tag's edit state
        /// </summary>
        internal string Edited { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Tag is event logged
        /// </summary>
        internal bool Eventlogged { get; set; }

        /// <summary>
        /// Gets or sets the event logging priority.
        /// </summary>
        internal int EventLoggingPriority { get; set; }

        /// <summary>
        /// Gets or sets the Group
        /// </summary>
        internal int Group { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Tag has a UDT Child
        /// </summary>
        internal bool HasUDTChild { get; set; }

        /// <summary>
        /// Gets or sets IDAS Name
        /// </summary>
        internal string InSQLName { get; set; }

        /// <summary>
        /// Gets or sets integer Alarm Deadband
        /// </summary>
        internal int IntegergAlmDeadband { get; set; }

        /// <summary>
        /// Gets or sets the integer Log Deadband
        /// </summary>
        internal int IntegergLogDeadband { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Tag is InOut
        /// </summary>
        internal int IOType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Tag is Logged
        /// </summary>
        internal bool IsLogged { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Tag is modified
        /// </summary>
        internal bool IsModified { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Tag is valid
        /// </summary>
        internal bool IsValid { get; set; }

        /// <summary>
        /// Gets or sets the Tag location
        /// </summary>
        internal string Location { get; set; }
        
        /// <summary>
        /// Gets or sets the Major Deviation
        /// </summary>
        internal float MajorDev { get; set; }

        /// <summary>
        /// Gets or sets the Minor Deviation
        /// </summary>
        internal float MinorDev { get; set; }

        /// <summary>
        /// Gets or sets the name of the Tag
        /// </summary>
        internal string Name { get; set; }

        /// <summary>
        /// Gets or sets the real Alarm Deadband
        /// </summary>
        internal float RealAlmDeadband { get; set; }

        /// <summary>
        /// Gets or sets the real Log Deadband
        /// </summary>
        internal float RealLogDeadband { get; set; }

        /// <summary>
        /// Gets or sets the source value
        /// </summary>
        internal int Source { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Tag is valid for IDAS DB
        /// </summary>
        internal bool ToInSQL { get; set; }

        /// <summary>
        /// Gets or sets the Tag type
        /// </summary>
        internal int Type { get; set; }

        /// <summary>
        /// Gets or sets the Tag Type Info
        /// </summary>
        internal string TypeInfo { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this Tag is a UDT
        /// </summary>
        internal bool UDT { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Tag has a UDT Parent 
        /// </summary>
        internal bool UDTChild { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this Tag has alarms enabled
        /// </summary>
        internal bool UseCountAlmInfo { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this Tag has read count enabled
        /// </summary>
        internal bool UseCountRead { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this Tag has write count enabled
        /// </summary>
        internal bool UseCountWrite { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this Tag has UseTagAsItem enabled
        /// </summary>
        internal bool UseTagAsItem { get; set; }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Fills the default values of the tag configuration information
        /// </summary>
        internal virtual void FillTagConfigurationInfo()
        {
            // Defaults shared by all tag types; virtual so a tag type can replace them. ItemName
            // and Name both take the tag name. ConfigurationInfo is replaced, not merged, so
            // anything set on it earlier is lost.
            this.ConfigurationInfo = new TagConfigurationInfo
            {
                StorageRate = 10,
                StorageType = 3,
                ValueDeadband = 0,
                RateDeadband = 0,
                TimeDeadband = 0,
                AcquisitionRate = 0,
                AcquisitionType = 1,
                ItemName = this.Name,
                MaxRaw = 0,
                MinRaw = 0,
                Scaling = 0,
                MaxEU = 0,
                MinEU = 0,
                StorageSize = 0,
                Name = this.Name,
                Description = this.Description,
                ServerTimestamp = 0,
                TagType = 1,
                WideString = false,
                MessageOff = "Off",
                MessageOn = "On",
                EngineeringUnit = "None",
                Deadband = 0,
                Interpolation = 254,
                ApplyScaling = false,
                RolloverValue = 0
            };
        }

        /// <summary>
        /// Fill Tag's ExtendedProperties
        /// Set the location of the tag
        /// </summary>
        internal virtual void FillExtendedProperties()
        {
            // Group is a one-based index into TagFactory.TagNames, which is filled in record
            // order. A value of 0, or one past the names read so far, adds no Location.
            // ConfigurationInfo must already be set, or this throws NullReferenceException.
            if (this.Group > 0 && this.Group <= TagFactory.TagNames.Count)
            {
                string notInCludeGroupName = "$System";
                string groupNameFromList = TagFactory.TagNames.ElementAt(this.Group - 1);
                // Ordinal, case-sensitive match, so a group spelled with other casing is looked up
                // and its hierarchy used.
                if (!groupNameFromList.Equals(notInCludeGroupName))
                {
                    // Rereads group.def for each tag. An unknown group still adds Location, with
                    // an empty value.
                    string groupName = TagGroup.ReadGroupHierarchy(groupNameFromList);
                    this.ConfigurationInfo.TagExtendedProperties.Add(new TagExtendedPropertyInfo()
                    {
                        Name = "Location",
                        ExtendedPropertyType = TagExtendedPropertyType.String.ToString(),
                        Value = groupName
                    });
                }
            }

            // Comments that are empty or only whitespace are left out.
            if (!string.IsNullOrWhiteSpace(this.AlmComment))
            {
                this.ConfigurationInfo.TagExtendedProperties.Add(
                    new TagExtendedPropertyInfo()
                    {
                        Name = "AlarmComment",
                        ExtendedPropertyType = TagExtendedPropertyType.String.ToString(),
                        Value = this.AlmComment
                    });
            }
        }
        #endregion
    }
}
