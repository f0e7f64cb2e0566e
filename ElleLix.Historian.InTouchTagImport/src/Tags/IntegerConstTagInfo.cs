/*
 * Reads an integer constant tag's initial value and engineering unit from the record buffer after
 * the base fields, and exposes both as XML-serialized properties. Its configuration is a signed
 * 32-bit integer analog tag with linear interpolation. The Fill method runs the base version
 * first, so the settings written here replace any that the base wrote.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ElleLix.Historian.InTouchTagImport.Tags
{
    [Serializable]
    [XmlType]
    internal class IntegerConstTagInfo : TagInfo
    {
        private string engineeringUnitField;

        private int initValueField;

        public IntegerConstTagInfo(byte[] tagBuffer, Dictionary<string, FieldMap> fieldMap)
            : base(tagBuffer, fieldMap)
        {
            var fieldMapItem = fieldMap["IntegerConstTagInfo-InitValueField"];
            // This read passes no length and relies on the field type alone, unlike the string
            // read below.
            initValueField = tagBuffer.GetData<int>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["IntegerConstTagInfo-EngineeringUnitField"];
            engineeringUnitField = tagBuffer.GetData<string>(fieldMapItem.Type, fieldMapItem.StartIndex, fieldMapItem.Length);
        }

        [XmlElement("engineeringUnit")]
        public string EngineeringUnit
        {
            get
            {
                return engineeringUnitField;
            }
            set
            {
                engineeringUnitField = value;
            }
        }

        [XmlElement("initValue")]
        public int InitValue
        {
            get
            {
                return initValueField;
            }
            set
            {
                initValueField = value;
            }
        }

        internal override void FillTagConfigurationInfo()
        {
            base.FillTagConfigurationInfo();

            ConfigurationInfo.TagType = (int)Constants.TagType.Analog;
            ConfigurationInfo.EngineeringUnit = engineeringUnitField;
            ConfigurationInfo.RawType = (int)Constants.RawType.Integer;
            // Convert.ToInt32(true) is 1, so the tag is recorded as signed.
            ConfigurationInfo.SignedInteger = Convert.ToInt32(true);
            ConfigurationInfo.IntegerSize = (int)Constants.IntSize.ThirtyTwoBits;
            ConfigurationInfo.Interpolation = (int)Constants.Interpolation.Linear;
        }
    }
}
