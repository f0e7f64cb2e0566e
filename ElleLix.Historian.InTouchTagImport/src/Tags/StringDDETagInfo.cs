/*
 * Models a string tag fed from an I/O source: after the base fields it reads a source, item name,
 * maximum string length and initial value from the buffer. FillTagConfigurationInfo derives the
 * storage size from the maximum length and marks the tag as a wide string stored on change.
 * FillExtendedProperties appends the item and access names when they carry text. The storage-size
 * rule is the same one StringTagInfo uses.
 */
using System;
using System.Collections.Generic;
using ElleLix.Historian.InTouchTagImport.IDASConfiguration;

namespace ElleLix.Historian.InTouchTagImport.Tags
{
    internal class StringDDETagInfo : TagInfo
    {
        internal string ItemName { get; set; }
        internal int MaxStringLength { get; set; }
        internal string InitValue { get; set; }        

        internal StringDDETagInfo(byte[] tagBuffer, Dictionary<string, FieldMap> fieldMap) : base(tagBuffer, fieldMap)
        {
            var fieldMapItem = fieldMap["StringDDETagInfo-Source"];
            Source = tagBuffer.GetData<int>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["StringDDETagInfo-ItemName"];
            ItemName = tagBuffer.GetData<string>(fieldMapItem.Type, fieldMapItem.StartIndex, fieldMapItem.Length);

            fieldMapItem = fieldMap["StringDDETagInfo-MaxStringLength"];
            MaxStringLength = tagBuffer.GetData<int>(fieldMapItem.Type, fieldMapItem.StartIndex, fieldMapItem.Length);

            fieldMapItem = fieldMap["StringDDETagInfo-InitValue"];
            InitValue = tagBuffer.GetData<string>(fieldMapItem.Type, fieldMapItem.StartIndex, fieldMapItem.Length);
        }

        internal override void FillTagConfigurationInfo()
        {
            base.FillTagConfigurationInfo();

            ConfigurationInfo.ItemName = ItemName;

            // Convert.ToInt16 throws OverflowException if MaxStringLength lies outside -32768 to
            // 32767.
            var dataLength = Convert.ToInt16(MaxStringLength);

            // A length of 0 or of 129 to 131 gives 131, and any other length is rounded up to the
            // next multiple of 8. For example, 50 gives 56, 8 stays 8, 130 gives 131 and 132 gives
            // 136.
            ConfigurationInfo.StorageSize =
                Convert.ToInt16(
                    dataLength == 0 || (dataLength >= 129 && dataLength <= 131)
                        ? 131
                        : Math.Ceiling(Convert.ToDouble(dataLength) / 8)*8);
            ConfigurationInfo.TagType = (int)Constants.TagType.String;
            ConfigurationInfo.StorageRate = (int)Constants.SfRATE.ON_CHANGE;
            ConfigurationInfo.WideString = true;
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
