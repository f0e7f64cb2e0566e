/*
 * Extends the integer tag with I/O source fields: it reads a source, item name, raw minimum and
 * maximum and an input conversion after IntegerTagInfo has read its own fields.
 * FillTagConfigurationInfo runs IntegerTagInfo's version first, which sets the raw range equal to
 * the engineering range with no scaling. It then replaces that raw range with IoMinRaw and
 * IoMaxRaw and the scaling with InputConversion. FillExtendedProperties appends the item and
 * access names after the integer alarm properties.
 */
using System;
using System.Collections.Generic;
using ElleLix.Historian.InTouchTagImport.IDASConfiguration;

namespace ElleLix.Historian.InTouchTagImport.Tags
{
    internal class IntegerDDETagInfo : IntegerTagInfo
    {
        internal int InputConversion { get; set; }
        internal int IoMaxRaw { get; set; }
        internal int IoMinRaw { get; set; }
        internal string ItemName { get; set;}

        internal IntegerDDETagInfo(byte[] tagBuffer, Dictionary<string, FieldMap> fieldMap) : base(tagBuffer, fieldMap)
        {
            var fieldMapItem = fieldMap["IntegerDDETagInfo-Source"];
            // Source is declared in a base class and assigned here, after the base constructors,
            // so this tag type's own map entry decides its value.
            Source = tagBuffer.GetData<int>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["IntegerDDETagInfo-ItemName"];
            ItemName = tagBuffer.GetData<string>(fieldMapItem.Type, fieldMapItem.StartIndex, fieldMapItem.Length);

            fieldMapItem = fieldMap["IntegerDDETagInfo-IoMinRaw"];
            IoMinRaw = tagBuffer.GetData<int>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["IntegerDDETagInfo-IoMaxRaw"];
            IoMaxRaw = tagBuffer.GetData<int>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["IntegerDDETagInfo-InputConversion"];
            InputConversion = tagBuffer.GetData<int>(fieldMapItem.Type, fieldMapItem.StartIndex);
        }

        internal override void FillTagConfigurationInfo()
        {
            base.FillTagConfigurationInfo();

            // Example: MinValue 0, MaxValue 100, IoMinRaw 0 and IoMaxRaw 4095 give MinRaw 0,
            // MaxRaw 4095, MinEU 0 and MaxEU 100; without these lines the raw range would stay 0
            // to 100 as the base set it.
            ConfigurationInfo.MaxRaw = IoMaxRaw;
            ConfigurationInfo.MinRaw = IoMinRaw;
            ConfigurationInfo.MaxEU = MaxValue;
            ConfigurationInfo.MinEU = MinValue;
            ConfigurationInfo.Scaling = InputConversion;
            ConfigurationInfo.ItemName = ItemName;
            ConfigurationInfo.TagType = (int)Constants.TagType.Analog;
            ConfigurationInfo.RawType = (int)Constants.RawType.Integer;
            ConfigurationInfo.IntegerSize = (int)Constants.IntSize.ThirtyTwoBits;
            ConfigurationInfo.SignedInteger = Convert.ToInt32(true);
        }

        internal override void FillExtendedProperties()
        {
            base.FillExtendedProperties();

            // Null, empty or whitespace-only names add no property, so entries appear only for
            // names that carry text.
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
