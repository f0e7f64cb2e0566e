/*
 * Reads a real constant tag's float initial value and engineering unit from the buffer after the
 * base fields and exposes both as XML-serialized properties. Its configuration is a floating
 * analog tag; unlike the integer constant, it uses zero-order hold interpolation and sets no
 * integer size or sign. The Fill method runs the base version first, so these settings replace any
 * that the base wrote.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ElleLix.Historian.InTouchTagImport.Tags
{

    [Serializable]
    [XmlType]
    internal class RealConstTagInfo : TagInfo
    {
        private string engineeringUnitField;

        private float initValueField;

        public RealConstTagInfo(byte[] tagBuffer, Dictionary<string, FieldMap> fieldMap)
            : base(tagBuffer, fieldMap)
        {
            var fieldMapItem = fieldMap["RealConstTagInfo-InitValueField"];
            // Read as a float with no length passed, relying on the field type alone.
            initValueField = tagBuffer.GetData<float>(fieldMapItem.Type, fieldMapItem.StartIndex);

            fieldMapItem = fieldMap["RealConstTagInfo-EngineeringUnitField"];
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
        public float InitValue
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
            ConfigurationInfo.RawType = (int)Constants.RawType.Floating;
            ConfigurationInfo.Interpolation = (int)Constants.Interpolation.ZeroOrderHold;
        }
    }
}
