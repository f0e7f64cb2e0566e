/*
 * Models a string tag that reads its maximum length and initial value from the buffer after the
 * base fields and exposes them through XML-attributed properties. FillTagConfigurationInfo runs
 * the base version first and then sets a wide string type stored on change. Its storage size is
 * derived from the maximum length by the same rule StringDDETagInfo uses.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ElleLix.Historian.InTouchTagImport.Tags
{
    internal class StringTagInfo : TagInfo
    {
        private string initValueField;

        private int maxStringLengthField;

        internal StringTagInfo(byte[] tagBuffer, Dictionary<string, FieldMap> fieldMap)
            : base(tagBuffer, fieldMap)
        {
            var fieldMapItem = fieldMap["StringTagInfo-MaxStringLengthField"];
            maxStringLengthField = tagBuffer.GetData<int>(fieldMapItem.Type, fieldMapItem.StartIndex, fieldMapItem.Length);

            fieldMapItem = fieldMap["StringTagInfo-InitValueField"];
            initValueField = tagBuffer.GetData<string>(fieldMapItem.Type, fieldMapItem.StartIndex,fieldMapItem.Length);
        }

        [XmlElement("initValue")]
        internal string InitValue
        {
            get
            {
                return this.initValueField;
            }

            set
            {
                this.initValueField = value;
            }
        }

        [XmlElement]
        internal int MaxStringLength
        {

            get
            {
                return this.maxStringLengthField;
            }

            set
            {
                this.maxStringLengthField = value;
            }
        }

        internal override void FillTagConfigurationInfo()
        {
            base.FillTagConfigurationInfo();

            // Narrowing to short throws OverflowException for lengths outside the Int16 range.
            var dataLength = Convert.ToInt16(this.maxStringLengthField);

            // A length of 0 or of 129 to 131 yields 131, and other lengths round up to a multiple
            // of 8. For example, 20 gives 24, 129 gives 131 and 200 stays 200.
            ConfigurationInfo.StorageSize =
                Convert.ToInt16(
                    dataLength == 0 || (dataLength >= 129 && dataLength <= 131)
                        ? 131
                        : Math.Ceiling(Convert.ToDouble(dataLength)/8)*8);
            ConfigurationInfo.TagType = (int)Constants.TagType.String;
            ConfigurationInfo.StorageRate = (int)Constants.SfRATE.ON_CHANGE;
            ConfigurationInfo.WideString = true;
        }
    }
}
