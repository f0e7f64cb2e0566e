/*
 * Builds a real (float) analog tag from a raw tag record and turns it into historian
 * configuration. The constructor lets the base read the common fields, then pulls each
 * real-specific value from the byte buffer at the offset and type that the field map gives under a
 * "RealTagInfo-" key. FillTagConfigurationInfo and FillExtendedProperties each call the base first
 * and then write into the shared ConfigurationInfo object, so later writes win and extended
 * properties are appended after the base's. The DDE subclass calls these same methods and then
 * replaces the raw range and scaling.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ElleLix.Historian.InTouchTagImport.IDASConfiguration;

namespace ElleLix.Historian.InTouchTagImport.Tags
{
    /// <summary>
    /// Real analog tag. Alarm limits are written as extended properties only when the base's check
    /// flags are set.
    /// </summary>
    internal class RealTagInfo : AnalogTagInfo
    {
        internal float InitValue { get; set; }
        /// <summary>
        /// MinValue and MaxValue serve as both the engineering limits and the raw limits in
        /// FillTagConfigurationInfo.
        /// </summary>
        internal float MinValue { get; set; }
        internal float MaxValue { get; set; }
        /// <summary>
        /// ValueDeadband is copied unchanged into the configuration by FillTagConfigurationInfo.
        /// </summary>
        internal float ValueDeadband { get; set; }
        /// <summary>
        /// The four limit values are written out only when their matching Checked flag is set;
        /// otherwise they are read here but not emitted.
        /// </summary>
        internal float HiHi { get; set; }
        internal float Hi { get; set; }
        internal float Low { get; set; }
        internal float LowLow { get; set; }
        internal float DevTarget { get; set; }

        /// <summary>
        /// Every key read below must be present in fieldMap; the dictionary indexer throws
        /// KeyNotFoundException for a missing one, which aborts construction.
        /// </summary>
        internal RealTagInfo(byte[] tagBuffer, Dictionary<string, FieldMap> fieldMap) : base(tagBuffer, fieldMap)
        {
            // The log and alarm deadbands are read as the map types them: floats below version 9,
            // integers from version 9 on.
            var fieldMapItem = fieldMap["RealTagInfo-RealLogDeadband"];
            // RealLogDeadband and RealAlmDeadband are inherited members; they are set here, after
            // the base constructor has run.
            RealLogDeadband = tagBuffer.GetData<float>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["RealTagInfo-RealAlmDeadband"];
            RealAlmDeadband = tagBuffer.GetData<float>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["RealTagInfo-InitValue"];
            InitValue = tagBuffer.GetData<float>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["RealTagInfo-MinValue"];
            MinValue = tagBuffer.GetData<float>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["RealTagInfo-MaxValue"];
            MaxValue = tagBuffer.GetData<float>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["RealTagInfo-ValueDeadband"];
            ValueDeadband = tagBuffer.GetData<float>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["RealTagInfo-HiHi"];
            HiHi = tagBuffer.GetData<float>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["RealTagInfo-Hi"];
            Hi = tagBuffer.GetData<float>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["RealTagInfo-Low"];
            Low = tagBuffer.GetData<float>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["RealTagInfo-LowLow"];
            LowLow = tagBuffer.GetData<float>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["RealTagInfo-DevTarget"];
            DevTarget = tagBuffer.GetData<float>(fieldMapItem.Type, fieldMapItem.StartIndex);
        }

        /// <summary>
        /// No scaling: the raw range mirrors the engineering range, so a subclass must override
        /// MinRaw and MaxRaw after calling this.
        /// </summary>
        internal override void FillTagConfigurationInfo()
        {
            // Calling the base first lets every assignment below replace whatever the base wrote
            // to the same fields.
            base.FillTagConfigurationInfo();

            ConfigurationInfo.MaxEU = MaxValue;
            ConfigurationInfo.MinEU = MinValue;
            // For example, MinValue 0 and MaxValue 100 give EU 0..100 and raw 0..100, so a stored
            // value maps to itself.
            ConfigurationInfo.MinRaw = MinValue;
            ConfigurationInfo.MaxRaw = MaxValue;
            ConfigurationInfo.ValueDeadband = ValueDeadband;
            ConfigurationInfo.TagType = (int)Constants.TagType.Analog;
            // NoScaling agrees with raw equal to EU; a subclass that changes the raw range also
            // replaces this code.
            ConfigurationInfo.Scaling = (int)Constants.ScaleCapabilities.NoScaling;
            ConfigurationInfo.RawType = (int)Constants.RawType.Floating;
            // With a floating raw type the integer size is set to Bit and signed to 0, since
            // Convert.ToInt32(false) is 0.
            ConfigurationInfo.IntegerSize = (int)Constants.IntSize.Bit;
            ConfigurationInfo.SignedInteger = Convert.ToInt32(false);
            ConfigurationInfo.Interpolation = (int)Constants.Interpolation.ZeroOrderHold;
        }

        internal override void FillExtendedProperties()
        {
            // Base properties are added first, so the alarm entries follow them in this fixed
            // order: Hi, Lo, LoLo, HiHi, Roc, RocUnit, MinorDev, MajorDev, DeviationTarget.
            base.FillExtendedProperties();

            // Float limits are formatted with the invariant culture so that the decimal separator
            // is always '.'.
            if (HiChecked)
            {
                ConfigurationInfo.TagExtendedProperties.Add(new TagExtendedPropertyInfo
                {
                    Name = "AlarmHi",
                    ExtendedPropertyType = TagExtendedPropertyType.Double.ToString(),
                    Value = Hi.ToString(CultureInfo.InvariantCulture)
                });
            }

            if (LowChecked)
            {
                ConfigurationInfo.TagExtendedProperties.Add(new TagExtendedPropertyInfo
                {
                    Name = "AlarmLo",
                    ExtendedPropertyType = TagExtendedPropertyType.Double.ToString(),
                    Value = Low.ToString(CultureInfo.InvariantCulture)
                });
            }

            if (LowLowChecked)
            {
                ConfigurationInfo.TagExtendedProperties.Add(new TagExtendedPropertyInfo
                {
                    Name = "AlarmLoLo",
                    ExtendedPropertyType = TagExtendedPropertyType.Double.ToString(),
                    Value = LowLow.ToString(CultureInfo.InvariantCulture)
                });
            }

            if (HiHiChecked)
            {
                ConfigurationInfo.TagExtendedProperties.Add(new TagExtendedPropertyInfo
                {
                    Name = "AlarmHiHi",
                    ExtendedPropertyType = TagExtendedPropertyType.Double.ToString(),
                    Value = HiHi.ToString(CultureInfo.InvariantCulture)
                });
            }

            // The ROC unit is written only alongside the ROC value, and only when the unit is
            // non-blank.
            if (RocChecked)
            {
                // AlarmRoc is typed Int32, unlike the Double type of the other limit entries; Roc
                // is an inherited value formatted with the invariant culture.
                ConfigurationInfo.TagExtendedProperties.Add(new TagExtendedPropertyInfo
                {
                    Name = "AlarmRoc",
                    ExtendedPropertyType = TagExtendedPropertyType.Int32.ToString(),
                    Value = Roc.ToString(CultureInfo.InvariantCulture)
                });

                if (!string.IsNullOrWhiteSpace(RocUnits))
                {
                    ConfigurationInfo.TagExtendedProperties.Add(new TagExtendedPropertyInfo
                    {
                        Name = "AlarmRocUnit",
                        ExtendedPropertyType = TagExtendedPropertyType.String.ToString(),
                        Value = RocUnits
                    });
                }
            }

            if (MinorDevChecked)
            {
                ConfigurationInfo.TagExtendedProperties.Add(new TagExtendedPropertyInfo
                {
                    Name = "AlarmMinorDev",
                    ExtendedPropertyType = TagExtendedPropertyType.Double.ToString(),
                    Value = MinorDev.ToString(CultureInfo.InvariantCulture)
                });
            }

            if (MajorDevChecked)
            {
                ConfigurationInfo.TagExtendedProperties.Add(new TagExtendedPropertyInfo
                {
                    Name = "AlarmMajorDev",
                    ExtendedPropertyType = TagExtendedPropertyType.Double.ToString(),
                    Value = MajorDev.ToString(CultureInfo.InvariantCulture)
                });
            }

            // One shared deviation target is written if either deviation alarm is enabled.
            if (MajorDevChecked || MinorDevChecked)
            {
                // For example, MinorDevChecked true and MajorDevChecked false give AlarmMinorDev
                // and one DeviationTarget; both true give both deviation entries but still a
                // single target.
                ConfigurationInfo.TagExtendedProperties.Add(new TagExtendedPropertyInfo
                {
                    Name = "DeviationTarget",
                    ExtendedPropertyType = TagExtendedPropertyType.Double.ToString(),
                    Value = DevTarget.ToString(CultureInfo.InvariantCulture)
                });
            }
        }
    }
}
