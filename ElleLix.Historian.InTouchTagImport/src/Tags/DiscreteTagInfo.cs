/*
 * Builds a discrete tag from a raw record buffer, reading each field at the offset and length
 * given by a named field-map entry, after the base constructor has read the shared fields.
 * FillTagConfigurationInfo and FillExtendedProperties each run the base version first and then add
 * or overwrite the discrete settings, so these values take precedence over the base ones. The
 * alarm state is kept as a raw number and is only turned into a name when the extended properties
 * are built.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ElleLix.Historian.InTouchTagImport.IDASConfiguration;

namespace ElleLix.Historian.InTouchTagImport.Tags
{
    internal class DiscreteTagInfo: TagInfo
    {
        internal bool InitValue { get; set; }
        /// <summary>
        /// Raw alarm state number as read from the buffer; it is exposed only as text through
        /// AlmState.
        /// </summary>
        private readonly int almStateField;
        internal int AlmPri { get; set;}
        internal string OnMsg { get; set; }
        internal string OffMsg { get; set; }

        internal DiscreteTagInfo(byte[] tagBuffer, Dictionary<string, FieldMap> fieldMap) : base(tagBuffer, fieldMap)
        {
            // Every lookup uses the dictionary indexer, so a missing key throws
            // KeyNotFoundException and construction fails.
            var fieldMapItem = fieldMap["DiscreteTagInfo-InitValue"];
            var initValueArray = tagBuffer.Skip(fieldMapItem.StartIndex).Take(fieldMapItem.Length).ToArray(); ;
            // BitArray takes bits least significant first, so index 0 is the lowest bit of the
            // first byte: a first byte of 0x03 gives true and 0x02 gives false. A zero Length
            // leaves the array empty and index 0 throws.
            var initValueBitArray = new BitArray(initValueArray);
            InitValue = initValueBitArray[0];

            fieldMapItem = fieldMap["DiscreteTagInfo-AlmStateField"];
            almStateField = tagBuffer.GetData<int>(fieldMapItem.Type, fieldMapItem.StartIndex, fieldMapItem.Length);

            fieldMapItem = fieldMap["DiscreteTagInfo-OnMsg"];
            OnMsg = tagBuffer.GetData<string>(fieldMapItem.Type, fieldMapItem.StartIndex, fieldMapItem.Length);

            fieldMapItem = fieldMap["DiscreteTagInfo-OffMsg"];
            OffMsg = tagBuffer.GetData<string>(fieldMapItem.Type, fieldMapItem.StartIndex, fieldMapItem.Length);

            fieldMapItem = fieldMap["DiscreteTagInfo-AlmPri"];
            AlmPri = tagBuffer.GetData<int>(fieldMapItem.Type, fieldMapItem.StartIndex, fieldMapItem.Length);
        }

        internal override void FillTagConfigurationInfo()
        {
            base.FillTagConfigurationInfo();

            ConfigurationInfo.TagType = (int)Constants.TagType.Discrete;
            ConfigurationInfo.StorageRate = 0;
            ConfigurationInfo.MessageOn = OnMsg;
            ConfigurationInfo.MessageOff = OffMsg;
            ConfigurationInfo.Interpolation = (int)Constants.Interpolation.ZeroOrderHold;
        }

        internal override void FillExtendedProperties()
        {
            base.FillExtendedProperties();

            if (!string.IsNullOrEmpty(AlmState))
            {
                ConfigurationInfo.TagExtendedProperties.Add(new TagExtendedPropertyInfo
                {
                    Name = "AlarmState",
                    ExtendedPropertyType = TagExtendedPropertyType.String.ToString(),
                    Value = AlmState
                });
            }
        }

        /// <summary>
        /// A number not defined in Constants.AlarmState yields an empty string, which makes
        /// FillExtendedProperties skip the AlarmState property.
        /// </summary>
        internal string AlmState => System.Enum.IsDefined(typeof(Constants.AlarmState), almStateField) ? System.Enum.GetName(typeof(Constants.AlarmState), almStateField) : string.Empty;
    }
}
