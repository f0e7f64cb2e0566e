/*
 * Extends the real tag with I/O source fields: it reads a source, item name, float raw minimum and
 * maximum and an input conversion after RealTagInfo has read its own fields.
 * FillTagConfigurationInfo runs RealTagInfo's version first and then overwrites the raw and
 * engineering ranges, scaling, item name and type settings, so these values are the final ones.
 * FillExtendedProperties appends the item and access names after the base properties.
 */
using System;
using System.Collections.Generic;
using ElleLix.Historian.InTouchTagImport.IDASConfiguration;

namespace ElleLix.Historian.InTouchTagImport.Tags
{
    internal class RealDDETagInfo : RealTagInfo
    {
        internal int InputConversion { get; set; }
        internal float IoMaxRaw { get; set; }
        internal float IoMinRaw { get; set; }
        internal string ItemName { get; set; }

        internal RealDDETagInfo(byte[] tagBuffer, Dictionary<string, FieldMap> fieldMap) : base(tagBuffer, fieldMap)
        {
            var fieldMapItem = fieldMap["RealDDETagInfo-Source"];
            // Source is assigned here, after the base constructors, so this tag type's own map
            // entry decides its value.
            Source = tagBuffer.GetData<int>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["RealDDETagInfo-ItemName"];
            ItemName = tagBuffer.GetData<string>(fieldMapItem.Type, fieldMapItem.StartIndex, fieldMapItem.Length);

            fieldMapItem = fieldMap["RealDDETagInfo-IoMinRaw"];
            IoMinRaw = tagBuffer.GetData<float>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["RealDDETagInfo-IoMaxRaw"];
            IoMaxRaw = tagBuffer.GetData<float>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["RealDDETagInfo-InputConversion"];
            InputConversion = tagBuffer.GetData<int>(fieldMapItem.Type, fieldMapItem.StartIndex);
        }

        internal override void FillTagConfigurationInfo()
        {
            base.FillTagConfigurationInfo();

            // Example: IoMinRaw 0, IoMaxRaw 10, MinValue 0 and MaxValue 500 give a raw range of 0
            // to 10 and an engineering range of 0 to 500, with InputConversion as the scaling
            // mode.
            ConfigurationInfo.MaxRaw = IoMaxRaw;
            ConfigurationInfo.MinRaw = IoMinRaw;
            ConfigurationInfo.MaxEU = MaxValue;
            ConfigurationInfo.MinEU = MinValue;
            ConfigurationInfo.Scaling = InputConversion;
            ConfigurationInfo.ItemName = ItemName;
            ConfigurationInfo.TagType = (int)Constants.TagType.Analog;
            ConfigurationInfo.RawType = (int)Constants.RawType.Floating;
            // Integer size and sign are still written for a floating raw type: Bit size and
            // Convert.ToInt32(false), which is 0.
            ConfigurationInfo.IntegerSize = (int)Constants.IntSize.Bit;
            ConfigurationInfo.SignedInteger = Convert.ToInt32(false);
            ConfigurationInfo.Interpolation = (int)Constants.Interpolation.ZeroOrderHold;
        }

        internal override void FillExtendedProperties()
        {
            base.FillExtendedProperties();

            // Null, empty or whitespace-only names add no property.
            if (!string.IsNullOrWhiteSpace(ItemName))
            {
                ConfigurationInfo.TagExtendedProperties.Add(new TagExtendedPropertyInfo
                {
                    Name = Constants.ITEMNAMEEXTENDEDPROPERTY,
                    ExtendedPropertyType = TagExtendedPropertyType.String.ToString(),
                    Value = ItemName
                });
            }

            if (!string.IsNullOrWhiteSpace(AccessName))
            {
                ConfigurationInfo.TagExtendedProperties.Add(new TagExtendedPropertyInfo
                {
                    Name = "AccessName",
                    ExtendedPropertyType = TagExtendedPropertyType.String.ToString(),
                    Value = AccessName
                });
            }
        }
    }
}
