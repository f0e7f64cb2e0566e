using System;
using System.Collections.Generic;
using System.Linq;

namespace ElleLix.Historian.InTouchTagImport.VersionMappers
{
    /// <summary>
    ///  Class contains the methods  which  initializes the fields for  intouch .map data associated with all the tag types  for  the version below version 9
    /// </summary>
    class VersionBelow9Mapper : IVersionFieldMapper
    {
        /// <summary>
        /// Initializes the dictionary for the field hashmap. Dictionary contaisn corresponding  field mapping data to tell the actual file structure  to parser for tag import
        /// </summary>
        /// <param name="processOptions"></param>
        public void InitializeFieldMap(ImportProcessOptions processOptions)
        {
            //initialize the Tag file fields hash map
            processOptions.InTouchFieldMap = processOptions.InTouchFieldMap ?? new Dictionary<string, FieldMap>();

            // The map is reused when already present, and Dictionary.Add throws ArgumentException
            // on a repeated key, so running this twice on the same options throws. Every key added
            // below must be unique across all of these methods.
            AddBaseTagInfoMapping(processOptions);

            // Call order does not change the result, since each entry is keyed by name. Many
            // entries share byte offsets (104 is used by six tag kinds), so the reader has to
            // choose entries by tag type rather than by position.
            AddAlarmGroupTagInfoMapping(processOptions);
            AddAnalogTagInfoMapping(processOptions);
            // Passing true and then false yields the distinct prefixes "IntegerDDETagInfo" and
            // "RealDDETagInfo". Both calls are needed, and neither causes a key clash.
            AddDDETagInfoMapping(true, processOptions);
            AddDDETagInfoMapping(false, processOptions);
            // The integer set leaves offset 176 unmapped, while the real set adds ValueDeadband
            // there. The two sets are therefore not the same size.
            AddTagInfoMapping(true, processOptions);
            AddTagInfoMapping(false, processOptions);
            AddDiscreteDDETagInfoMapping(processOptions);
            AddDiscreteTagInfoMapping(processOptions);

            AddStringDDETagInfoMapping(processOptions);
            AddStringTagInfoMapping(processOptions);
            // The integer and real const entries share offsets 104 to 141 and differ only in the
            // type read at 104.
            AddConstTagInfoMapping(true, processOptions);
            AddConstTagInfoMapping(false, processOptions);
            AddDiscreteConstTagInfoMapping(processOptions);
        }

        /// <summary>
        /// Initializes common base tag information fields
        /// </summary>
        /// <param name="processOptions"></param>
        private void AddBaseTagInfoMapping(ImportProcessOptions processOptions)
        {
            // The common header is laid out back to back. Name covers 0 to 33, Description covers
            // 33 to 84 (33 + 51), then TagType sits at 84, TagIOType at 86 and Group at 88. Bytes
            // 90 and 91 are left unmapped.
            processOptions.InTouchFieldMap.Add("TagType", new FieldMap { Name = "TagType", StartIndex = 84, Length = 2, Type = TypeCode.Int16 });
            processOptions.InTouchFieldMap.Add("TagIOType", new FieldMap { Name = "TagIOType", StartIndex = 86, Length = 2, Type = TypeCode.Int16 });
            processOptions.InTouchFieldMap.Add("Name", new FieldMap { Name = "Name", StartIndex = 0, Length = Constants.TAGNAMELENGTH_VERSIONBELOW9, Type = TypeCode.String });
            //cardinal value 1 is used for string data length, const data Length, string dde data Length
            processOptions.InTouchFieldMap.Add("CardinalValue1", new FieldMap { Name = "CardinalValue1", StartIndex = 92, Length = 4, Type = TypeCode.Int32 });
            //Cardinal value 2 is used as Alm Override flag and to specify whether a const data is numeric or string
            processOptions.InTouchFieldMap.Add("CardinalValue2", new FieldMap { Name = "CardinalValue2", StartIndex = 328, Length = 4, Type = TypeCode.Int32 });
            processOptions.InTouchFieldMap.Add("Description", new FieldMap { Name = "Description", StartIndex = 33, Length = Constants.TAGDESCRIPTIONLENGTH_VERSIONBELOW9, Type = TypeCode.String });
            processOptions.InTouchFieldMap.Add("Group", new FieldMap { Name = "Group", StartIndex = 88, Length = 2, Type = TypeCode.Int16 });
            // Fields from 328 upward sit beyond every type-specific block, the highest of which
            // ends at 300.
            processOptions.InTouchFieldMap.Add("EventLoggingPriority", new FieldMap { Name = "EventLoggingPriority", StartIndex = 340, Length = 2, Type = TypeCode.Int16 });
            processOptions.InTouchFieldMap.Add("AlmDevDeadband", new FieldMap { Name = "AlmDevDeadband", StartIndex = 348, Length = 4, Type = TypeCode.Single });
            processOptions.InTouchFieldMap.Add("MinorDev", new FieldMap { Name = "MinorDev", StartIndex = 352, Length = 4, Type = TypeCode.Single });
            processOptions.InTouchFieldMap.Add("MajorDev", new FieldMap { Name = "MajorDev", StartIndex = 356, Length = 4, Type = TypeCode.Single });
            // Udt is read as TypeCode.Char even though it is mapped with a length of 4.
            processOptions.InTouchFieldMap.Add("Udt", new FieldMap { Name = "Udt", StartIndex = 360, Length = 4, Type = TypeCode.Char });
        }
        /// <summary>
        /// Initializes Analog tag DDE parameter fields for the existing InTouch Tag versions
        /// Version running on Intouch 7.1 or later ( file Version 6 or later)s have extra fields to indicate whether a tag is Integer data type or real data type. 
        /// </summary>
        /// <param name="isIntegerTag"></param>
        /// <param name="processOptions"></param>
        private void AddDDETagInfoMapping(bool isIntegerTag, ImportProcessOptions processOptions)
        {
            // Keys take the form prefix + "-" + field, for example "IntegerDDETagInfo-Source".
            // Consumers must look them up with exactly these strings.
            string prefixChar = isIntegerTag ? "IntegerDDETagInfo" : "RealDDETagInfo";

            processOptions.InTouchFieldMap.Add(prefixChar + "-Source", new FieldMap { Name = prefixChar + "-Source", StartIndex = 200, Length = 4, Type = TypeCode.Int32 });
            // ItemName covers 204 to 285 (204 + 81). IoMinRaw starts at 288, so bytes 285 to 287
            // are left unmapped.
            processOptions.InTouchFieldMap.Add(prefixChar + "-ItemName", new FieldMap { Name = prefixChar + "-ItemName", StartIndex = 204, Length = 81, Type = TypeCode.String });
            processOptions.InTouchFieldMap.Add(prefixChar + "-IoMinRaw", new FieldMap { Name = prefixChar + "-IoMinRaw", StartIndex = 288, Length = 4, Type = TypeCode.Int32 });
            processOptions.InTouchFieldMap.Add(prefixChar + "-IoMaxRaw", new FieldMap { Name = prefixChar + "-IoMaxRaw", StartIndex = 292, Length = 4, Type = TypeCode.Int32 });
            processOptions.InTouchFieldMap.Add(prefixChar + "-InputConversion", new FieldMap { Name = prefixChar + "-InputConversion", StartIndex = 296, Length = 4, Type = TypeCode.Int32 });
        }
        /// <summary>
        /// Initializes Common tag field mapping for the existing InTouch Tag versions.
        /// Version running on Intouch 7.1 or later ( file Version 6 or later)s have extra fields to indicate whether a tag is Integer data type or real data type.
        /// </summary>
        /// <param name="isIntegerTag">When bool is true, returns Integer specific Tag field. Otherwise returns Real specific Tag fields during InTouch Tag Import</param>
        /// <param name="processOptions">Contains the TagFields Hash Map which has data on the attributes and the structure of the tag *.map than contains information about all the tags from the source.</param>
        private void AddTagInfoMapping(bool isIntegerTag, ImportProcessOptions processOptions)
        {
            // These key names, including "IntegergLogDeadband", are lookup strings and must match
            // the parser's key strings character for character.
            string prefixChar = isIntegerTag ? "IntegerTagInfo" : "RealTagInfo";

            // int.LogDeadband or flt.LogDeadband
            processOptions.InTouchFieldMap.Add(isIntegerTag ? prefixChar + "-IntegergLogDeadband" : prefixChar + "-RealLogDeadband", new FieldMap { Name = isIntegerTag ? prefixChar + "-IntegergLogDeadband" : prefixChar + "-RealLogDeadband", StartIndex = 332, Length = 4, Type = isIntegerTag ? TypeCode.Int32 : TypeCode.Single });
            //int.AlmDeadband or flt.AlmDeadband
            processOptions.InTouchFieldMap.Add(isIntegerTag ? prefixChar + "-IntegergAlmDeadband" : prefixChar + "-RealAlmDeadband", new FieldMap { Name = isIntegerTag ? prefixChar + "-IntegergAlmDeadband" : prefixChar + "-RealAlmDeadband", StartIndex = 344, Length = 4, Type = isIntegerTag ? TypeCode.Int32 : TypeCode.Single });

            // Common int/flt fields
            processOptions.InTouchFieldMap.Add(prefixChar + "-InitValue", new FieldMap { Name = prefixChar + "-InitValue", StartIndex = 164, Length = 4, Type = isIntegerTag ? TypeCode.Int32 : TypeCode.Single });
            // The analog value block runs in 4-byte steps from 164 to 200. This is directly after
            // EguField ends at 163 (130 + 33) and directly before the DDE Source at 200.
            processOptions.InTouchFieldMap.Add(prefixChar + "-MinValue", new FieldMap { Name = prefixChar + "-MinValue", StartIndex = 168, Length = 4, Type = isIntegerTag ? TypeCode.Int32 : TypeCode.Single });
            processOptions.InTouchFieldMap.Add(prefixChar + "-MaxValue", new FieldMap { Name = prefixChar + "-MaxValue", StartIndex = 172, Length = 4, Type = isIntegerTag ? TypeCode.Int32 : TypeCode.Single });
            processOptions.InTouchFieldMap.Add(prefixChar + "-HiHi", new FieldMap { Name = prefixChar + "-HiHi", StartIndex = 180, Length = 4, Type = isIntegerTag ? TypeCode.Int32 : TypeCode.Single });
            processOptions.InTouchFieldMap.Add(prefixChar + "-Hi", new FieldMap { Name = prefixChar + "-Hi", StartIndex = 184, Length = 4, Type = isIntegerTag ? TypeCode.Int32 : TypeCode.Single });
            processOptions.InTouchFieldMap.Add(prefixChar + "-Low", new FieldMap { Name = prefixChar + "-Low", StartIndex = 188, Length = 4, Type = isIntegerTag ? TypeCode.Int32 : TypeCode.Single });
            processOptions.InTouchFieldMap.Add(prefixChar + "-LowLow", new FieldMap { Name = prefixChar + "-LowLow", StartIndex = 192, Length = 4, Type = isIntegerTag ? TypeCode.Int32 : TypeCode.Single });
            processOptions.InTouchFieldMap.Add(prefixChar + "-DevTarget", new FieldMap { Name = prefixChar + "-DevTarget", StartIndex = 196, Length = 4, Type = isIntegerTag ? TypeCode.Int32 : TypeCode.Single });
            // Only real tags map offset 176, so a lookup of "IntegerTagInfo-ValueDeadband" throws
            // KeyNotFoundException.
            if (!isIntegerTag)
                processOptions.InTouchFieldMap.Add(prefixChar + "-ValueDeadband", new FieldMap { Name = prefixChar + "-ValueDeadband", StartIndex = 176, Length = 4, Type = TypeCode.Single });

        }

        /// <summary>
        /// Initializes Discrete DDE tag field mapping for the existing InTouch Tag versions
        /// </summary>
        /// <param name="processOptions"></param>
        private void AddDiscreteDDETagInfoMapping(ImportProcessOptions processOptions)
        {
            string prefixChar = "DiscreteDDETagInfo";
            // For discrete DDE tags, Source at 140 follows DiscreteTagInfo-AlmPri, which ends at
            // 140 (138 + 2). ItemName then covers 144 to 225.
            processOptions.InTouchFieldMap.Add(prefixChar + "-Source", new FieldMap { Name = prefixChar + "-Source", StartIndex = 140, Length = 4, Type = TypeCode.Int32 });
            processOptions.InTouchFieldMap.Add(prefixChar + "-ItemName", new FieldMap { Name = prefixChar + "-ItemName", StartIndex = 144, Length = 81, Type = TypeCode.String });
            // InputConversion follows ItemName at 228 (225 rounded up to four bytes), as in the
            // analog DDE layout, where it comes after the raw range at 296.
            processOptions.InTouchFieldMap.Add(prefixChar + "-InputConversion", new FieldMap { Name = prefixChar + "-InputConversion", StartIndex = 228, Length = 4, Type = TypeCode.Int32 });
        }
        /// <summary>
        /// Initializes Discrete tag field mapping for the existing InTouch Tag versions
        /// </summary>
        /// <param name="processOptions"></param>
        private void AddDiscreteTagInfoMapping(ImportProcessOptions processOptions)
        {
            // Discrete fields are packed with no gaps. InitValue is at 104, AlmStateField at 105,
            // OnMsg covers 106 to 122 and OffMsg covers 122 to 138.
            processOptions.InTouchFieldMap.Add("DiscreteTagInfo-InitValue", new FieldMap { Name = "DiscreteTagInfo-InitValue", StartIndex = 104, Length = 1, Type = TypeCode.Char });
            // This entry is one byte long but typed Int32, so the reader decides how a single byte
            // becomes an Int32.
            processOptions.InTouchFieldMap.Add("DiscreteTagInfo-AlmStateField", new FieldMap { Name = "DiscreteTagInfo-AlmStateField", StartIndex = 105, Length = 1, Type = TypeCode.Int32 });
            processOptions.InTouchFieldMap.Add("DiscreteTagInfo-OnMsg", new FieldMap { Name = "DiscreteTagInfo-OnMsg", StartIndex = 106, Length = 16, Type = TypeCode.String });
            processOptions.InTouchFieldMap.Add("DiscreteTagInfo-OffMsg", new FieldMap { Name = "DiscreteTagInfo-OffMsg", StartIndex = 122, Length = 16, Type = TypeCode.String });
            processOptions.InTouchFieldMap.Add("DiscreteTagInfo-AlmPri", new FieldMap { Name = "DiscreteTagInfo-AlmPri", StartIndex = 138, Length = 2, Type = TypeCode.Int32 });
        }
        /// <summary>
        /// Initializes String DDE tag field mapping for the existing InTouch Tag versions
        /// </summary>
        /// <param name="processOptions"></param>
        private void AddStringDDETagInfoMapping(ImportProcessOptions processOptions)
        {
            string prefixChar = "StringDDETagInfo";
            // Source at 240 follows the string initial value, which ends at 237 (105 + 132). Bytes
            // 237 to 239 are left unmapped.
            processOptions.InTouchFieldMap.Add(prefixChar + "-Source", new FieldMap { Name = prefixChar + "-Source", StartIndex = 240, Length = 4, Type = TypeCode.Int32 });
            processOptions.InTouchFieldMap.Add(prefixChar + "-ItemName", new FieldMap { Name = prefixChar + "-ItemName", StartIndex = 244, Length = 81, Type = TypeCode.String });
            // The maximum string length is held in the single byte at 104 and typed Int32. The
            // same layout is repeated in AddStringTagInfoMapping.
            processOptions.InTouchFieldMap.Add(prefixChar + "-MaxStringLength", new FieldMap { Name = prefixChar + "-MaxStringLength", StartIndex = 104, Length = 1, Type = TypeCode.Int32 });
            processOptions.InTouchFieldMap.Add(prefixChar + "-InitValue", new FieldMap { Name = prefixChar + "-InitValue", StartIndex = 105, Length = 132, Type = TypeCode.String });
        }
        /// <summary>
        /// Initializes String tag field mapping for the existing InTouch Tag versions
        /// </summary>
        /// <param name="processOptions"></param>
        private void AddStringTagInfoMapping(ImportProcessOptions processOptions)
        {
            // These keys end in "Field", unlike the DDE string keys, even though both use the same
            // offsets.
            processOptions.InTouchFieldMap.Add("StringTagInfo-MaxStringLengthField", new FieldMap { Name = "StringTagInfo-MaxStringLengthField", StartIndex = 104, Length = 1, Type = TypeCode.Int32 });
            processOptions.InTouchFieldMap.Add("StringTagInfo-InitValueField", new FieldMap { Name = "StringTagInfo-InitValueField", StartIndex = 105, Length = 132, Type = TypeCode.String });
        }
        /// <summary>
        /// Initializes Int or Float Const tag field mapping for the existing InTouch Tag versions
        /// </summary>
        /// <param name="isIntegerTag">When bool is true, returns Integer specific Tag Const field. Otherwise returns Real specific Tag Const fields during InTouch Tag Import</param>
        /// <param name="processOptions"></param>
        private void AddConstTagInfoMapping(bool isIntegerTag, ImportProcessOptions processOptions)
        {
            string prefixChar = isIntegerTag ? "IntegerConstTagInfo" : "RealConstTagInfo";
            // The integer or real value occupies 104 to 108. Engineering units then cover 108 to
            // 141 (108 + 33).
            processOptions.InTouchFieldMap.Add(prefixChar + "-InitValueField", new FieldMap { Name = prefixChar + "-InitValueField", StartIndex = 104, Length = 4, Type = isIntegerTag ? TypeCode.Int32 : TypeCode.Single });
            processOptions.InTouchFieldMap.Add(prefixChar + "-EngineeringUnitField", new FieldMap { Name = prefixChar + "-EngineeringUnitField", StartIndex = 108, Length = 33, Type = TypeCode.String });
        }
        /// <summary>
        /// Initializes Discrete Const tag field mapping for the existing InTouch Tag versions
        /// </summary>
        /// <param name="processOptions"></param>
        private void AddDiscreteConstTagInfoMapping(ImportProcessOptions processOptions)
        {
            processOptions.InTouchFieldMap.Add("DiscreteConstTagInfo-InitValueField", new FieldMap { Name = "DiscreteConstTagInfo-InitValueField", StartIndex = 104, Length = 1, Type = TypeCode.Char });
        }
        /// <summary>
        /// Intializes Analog tag information field mapping for all the existing versions of the tag files.
        /// </summary>
        /// <param name="processOptions"></param>
        private void AddAnalogTagInfoMapping(ImportProcessOptions processOptions)
        {
            // Offsets 104 to 108 hold a 4-byte flag set. Seven 2-byte alarm priorities follow,
            // covering 108 to 122.
            processOptions.InTouchFieldMap.Add("RealInfoFlagSet", new FieldMap { Name = "RealInfoFlagSet", StartIndex = 104, Length = 4, Type = TypeCode.Int32 });
            processOptions.InTouchFieldMap.Add("AlmPriHiHiField", new FieldMap { Name = "AlmPriHiHiField", StartIndex = 108, Length = 2, Type = TypeCode.Int16 });
            processOptions.InTouchFieldMap.Add("AlmPriHiField", new FieldMap { Name = "AlmPriHiField", StartIndex = 110, Length = 2, Type = TypeCode.Int16 });
            processOptions.InTouchFieldMap.Add("AlmPriLoField", new FieldMap { Name = "AlmPriLoField", StartIndex = 112, Length = 2, Type = TypeCode.Int16 });
            processOptions.InTouchFieldMap.Add("AlmPriLoLoField", new FieldMap { Name = "AlmPriLoLoField", StartIndex = 114, Length = 2, Type = TypeCode.Int16 });
            processOptions.InTouchFieldMap.Add("AlmPriMinorDevField", new FieldMap { Name = "AlmPriMinorDevField", StartIndex = 116, Length = 2, Type = TypeCode.Int16 });
            processOptions.InTouchFieldMap.Add("AlmPriMajorDevField", new FieldMap { Name = "AlmPriMajorDevField", StartIndex = 118, Length = 2, Type = TypeCode.Int16 });
            // AlmPriROCField ends at 122, so bytes 122 to 125 are skipped before RocField at 126.
            processOptions.InTouchFieldMap.Add("AlmPriROCField", new FieldMap { Name = "AlmPriROCField", StartIndex = 120, Length = 2, Type = TypeCode.Int16 });
            processOptions.InTouchFieldMap.Add("RocField", new FieldMap { Name = "RocField", StartIndex = 126, Length = 2, Type = TypeCode.Int16 });
            processOptions.InTouchFieldMap.Add("RocUnitsField", new FieldMap { Name = "RocUnitsField", StartIndex = 128, Length = 2, Type = TypeCode.Int16 });
            processOptions.InTouchFieldMap.Add("EguField", new FieldMap { Name = "EguField", StartIndex = 130, Length = 33, Type = TypeCode.String });
        }
        /// <summary>
        /// Intializes Alarm group tag information field mapping for all the existing versions of the tag files.
        /// </summary>
        /// <param name="processOptions"></param>
        private void AddAlarmGroupTagInfoMapping(ImportProcessOptions processOptions)
        {
            // AlarmGroupLevelField reuses offset 104, which analog, discrete, string and const
            // tags also claim.
            processOptions.InTouchFieldMap.Add("AlarmGroupLevelField", new FieldMap { Name = "AlarmGroupLevelField", StartIndex = 104, Length = 2, Type = TypeCode.Int16 });
        }
    }
}
