/*
 * Models an integer analog tag: after AnalogTagInfo reads the shared fields, the constructor reads
 * the deadbands, initial value, engineering range, four alarm limits and deviation target through
 * named field-map entries. FillTagConfigurationInfo writes a signed 32-bit integer analog
 * configuration whose raw range equals its engineering range with no scaling.
 * FillExtendedProperties adds one property for each alarm whose base check flag is set, plus a
 * deviation target when either deviation alarm is on. IntegerDDETagInfo calls both methods first
 * and then overwrites the range and scaling.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ElleLix.Historian.InTouchTagImport.IDASConfiguration;

namespace ElleLix.Historian.InTouchTagImport.Tags
{
    internal class IntegerTagInfo : AnalogTagInfo
    {
        internal int InitValue { get; set;}
        internal int MinValue { get; set;}
        internal int MaxValue { get; set;}
        internal int HiHi { get; set;}
        internal int Hi { get; set;}
        internal int Low { get; set;}
        internal int LowLow { get; set;}
        internal int DevTarget { get; set;}
        internal float ValueDeadband { get; set;}                

        internal IntegerTagInfo(byte[] tagBuffer, Dictionary<string, FieldMap> fieldMap) : base(tagBuffer, fieldMap)
        {
            // Both deadbands are declared in a base class and are filled here from this tag type's
            // entries; a missing key throws KeyNotFoundException.
            var fieldMapItem = fieldMap["IntegerTagInfo-IntegergLogDeadband"];
            IntegergLogDeadband = tagBuffer.GetData<int>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["IntegerTagInfo-IntegergAlmDeadband"];
            IntegergAlmDeadband = tagBuffer.GetData<int>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["IntegerTagInfo-InitValue"];
            // Each integer read here passes no length and relies on the field type from the map.
            InitValue = tagBuffer.GetData<int>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["IntegerTagInfo-MinValue"];
            MinValue = tagBuffer.GetData<int>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["IntegerTagInfo-MaxValue"];
            MaxValue = tagBuffer.GetData<int>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["IntegerTagInfo-HiHi"];
            HiHi = tagBuffer.GetData<int>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["IntegerTagInfo-Hi"];
            Hi = tagBuffer.GetData<int>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["IntegerTagInfo-Low"];
            Low = tagBuffer.GetData<int>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["IntegerTagInfo-LowLow"];
            LowLow = tagBuffer.GetData<int>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["IntegerTagInfo-DevTarget"];
            DevTarget = tagBuffer.GetData<int>(fieldMapItem.Type, fieldMapItem.StartIndex);
        }

        internal override void FillTagConfigurationInfo()
        {
            base.FillTagConfigurationInfo();

            // Engineering and raw ranges get the same values, and Scaling is NoScaling; for
            // MinValue -50 and MaxValue 50 both ranges are -50 to 50.
            ConfigurationInfo.MaxEU = MaxValue;
            ConfigurationInfo.MinEU = MinValue;
            ConfigurationInfo.MinRaw = MinValue;
            ConfigurationInfo.MaxRaw = MaxValue;
            ConfigurationInfo.Scaling = (int)Constants.ScaleCapabilities.NoScaling;
            ConfigurationInfo.RawType = (int)Constants.RawType.Integer;
            ConfigurationInfo.IntegerSize = (int)Constants.IntSize.ThirtyTwoBits;
            ConfigurationInfo.SignedInteger = Convert.ToInt32(true);
            ConfigurationInfo.ValueDeadband = ValueDeadband;
            ConfigurationInfo.TagType = (int)Constants.TagType.Analog;
        }

        internal override void FillExtendedProperties()
        {
            base.FillExtendedProperties();

            // Limits are written as text in the invariant culture, so a decimal separator is
            // always a dot whatever the machine's settings; Hi 75 becomes "75" with type Double.
            // Properties are appended in the order Hi, Lo, LoLo, HiHi, Roc, Roc unit, MinorDev,
            // MajorDev, DeviationTarget, each only when its flag is set.
            if (HiChecked)
            {
                ConfigurationInfo.TagExtendedProperties.Add(new TagExtendedPropertyInfo
                {
                    Name = "AlarmHi",
                    ExtendedPropertyType = TagExtendedPropertyType.Double.ToString(),
                    Value = Convert.ToDouble(Hi).ToString(CultureInfo.InvariantCulture)
                });
            }

            if (LowChecked)
            {
                ConfigurationInfo.TagExtendedProperties.Add(new TagExtendedPropertyInfo
                {
                    Name = "AlarmLo",
                    ExtendedPropertyType = TagExtendedPropertyType.Double.ToString(),
                    Value = Convert.ToDouble(Low).ToString(CultureInfo.InvariantCulture)
                });
            }

            if (LowLowChecked)
            {
                ConfigurationInfo.TagExtendedProperties.Add(new TagExtendedPropertyInfo
                {
                    Name = "AlarmLoLo",
                    ExtendedPropertyType = TagExtendedPropertyType.Double.ToString(),
                    Value = Convert.ToDouble(LowLow).ToString(CultureInfo.InvariantCulture)
                });
            }

            if (HiHiChecked)
            {
                ConfigurationInfo.TagExtendedProperties.Add(new TagExtendedPropertyInfo
                {
                    Name = "AlarmHiHi",
                    ExtendedPropertyType = TagExtendedPropertyType.Double.ToString(),
                    Value = Convert.ToDouble(HiHi).ToString(CultureInfo.InvariantCulture)
                });
            }

            // Roc is recorded with the Int32 type rather than Double like the limits.
            if (RocChecked)
            {
                ConfigurationInfo.TagExtendedProperties.Add(new TagExtendedPropertyInfo
                {
                    Name = "AlarmRoc",
                    ExtendedPropertyType = TagExtendedPropertyType.Int32.ToString(),
                    Value = Roc.ToString(CultureInfo.InvariantCulture)
                });

                // The unit check is nested, so a unit is recorded only alongside an enabled
                // rate-of-change alarm and only when it has text.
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

            // DeviationTarget is added once when either deviation alarm is on, so enabling both
            // does not add it twice; DevTarget 20 becomes "20".
            if (MajorDevChecked || MinorDevChecked)
            {
                ConfigurationInfo.TagExtendedProperties.Add(new TagExtendedPropertyInfo
                {
                    Name = "DeviationTarget",
                    ExtendedPropertyType = TagExtendedPropertyType.Double.ToString(),
                    Value = Convert.ToDouble(DevTarget).ToString(CultureInfo.InvariantCulture)
                });
            }
        }
    }
}
