using System;
using System.Collections.Generic;

namespace ElleLix.Historian.InTouchTagImport.VersionMappers
{
    /// <summary>
    /// A field mapper for v9 and v10 to imit the tag definition from tagname.x file
    /// </summary>
    internal class Version9Mapper : IVersionFieldMapper
    {
        #region Public methods
        /// <summary>
        /// Initialize the v9 Field Map so that the tagname.x file can be read
        /// </summary>
        /// <param name="processOptions">Import process options.</param>
        public void InitializeFieldMap( ImportProcessOptions processOptions )
        {
            // An existing map is reused and extended. Dictionary.Add throws ArgumentException on a
            // duplicate key, so running this twice on the same options throws.
            processOptions.InTouchFieldMap = processOptions.InTouchFieldMap ?? new Dictionary<string, FieldMap>();

            // Base fields cover the common part of each record: name at 0, description at 129,
            // then tag type and IO type at 290 and 292. Every tag kind relies on these.
            AddBaseTagInfoMapping( processOptions );

            // The kind-specific maps below reuse the same byte ranges from offset 316 onward.
            // Which entry applies depends on the tag type read from the record, so overlapping
            // offsets between kinds are expected.
            AddAlarmGroupTagInfoMapping( processOptions );

            // Analog fields span 316 to 374, ending with a 33-byte units string at 342.
            AddAnalogTagInfoMapping( processOptions );

            // The integer and real variants use the same offsets and differ only in their key
            // prefix.
            AddDDETagInfoMapping( true, processOptions );
            // Called once per prefix. Calling either variant twice would hit a duplicate key.
            AddDDETagInfoMapping( false, processOptions );

            // The integer variant gets no value deadband entry, so it adds one key fewer than the
            // real variant.
            AddTagInfoMapping( true, processOptions );
            // The real variant also maps the value deadband at 388, which lies between the maximum
            // at 384 and the high-high limit at 392.
            AddTagInfoMapping( false, processOptions );

            // The discrete I/O source sits at 352, not at 412 as for analog I/O tags, because the
            // discrete record layout is shorter.
            AddDiscreteDDETagInfoMapping( processOptions );

            // Discrete fields are packed tightly: initial value at 316, alarm state at 317, then
            // two 16-byte messages at 318 and 334.
            AddDiscreteTagInfoMapping( processOptions );

            // The string I/O source sits at 452, after the 132-byte initial value that starts at
            // 317.
            AddStringDDETagInfoMapping( processOptions );

            // Shares offsets 316 and 317 with the string I/O map, because both records start their
            // kind-specific data the same way.
            AddStringTagInfoMapping( processOptions );

            // Each constant variant adds two keys under its own prefix, so the two calls do not
            // collide.
            AddConstTagInfoMapping( true, processOptions );
            // The real variant reads the initial value at 316 as a 4-byte single instead of an
            // Int32.
            AddConstTagInfoMapping( false, processOptions );

            // Uses a one-byte initial value at 316, the same place discrete tags keep theirs.
            AddDiscreteConstTagInfoMapping( processOptions );
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Add the Alarm Group tag definition field mapping for reading from tagname.x file
        /// </summary>
        /// <param name="processOptions">Import process options.</param>
        private void AddAlarmGroupTagInfoMapping( ImportProcessOptions processOptions )
        {
            //AlarmGroupLevelField 4byte integer :ElleLix.Historian.InTouchTagImport.CSpecific#CAlarmGroupTagInfo     :
            processOptions.InTouchFieldMap.Add( "AlarmGroupLevelField", new FieldMap { Name = "AlarmGroupLevelField", StartIndex = 316, Length = 4, Type = TypeCode.Int32 } );
        }

        /// <summary>
        /// Add the base tag definition field mapping for reading from tagname.x file
        /// </summary>
        /// <param name="processOptions">Import process options.</param>
        private void AddBaseTagInfoMapping( ImportProcessOptions processOptions )
        {
            //TagType 2byte integer :CTagBase     : Offset 290
            processOptions.InTouchFieldMap.Add( "TagType", new FieldMap() { Name = "TagType", StartIndex = 290, Length = 2, Type = TypeCode.Int16 } );

            //TagIOType 2byte integer :CTagBase     : Offset 292
            processOptions.InTouchFieldMap.Add( "TagIOType", new FieldMap() { Name = "TagIOType", StartIndex = 292, Length = 2, Type = TypeCode.Int16 } );

            //Name 129byte char16_t :CTagBase     : Offset 0
            processOptions.InTouchFieldMap.Add( "Name", new FieldMap { Name = "Name", StartIndex = 0, Length = Constants.TAGNAMELENGTH, Type = TypeCode.String } );

            //CardinalValue1 4byte integer :     : Offset 302
            processOptions.InTouchFieldMap.Add( "CardinalValue1", new FieldMap { Name = "CardinalValue1", StartIndex = 302, Length = 4, Type = TypeCode.Int32 } );

            //CardinalValue2 4byte integer :     : Offset 712
            processOptions.InTouchFieldMap.Add( "CardinalValue2", new FieldMap { Name = "CardinalValue2", StartIndex = 712, Length = 4, Type = TypeCode.Int32 } );

            //Description 161byte char16_t : CTagBase     : Offset 129
            processOptions.InTouchFieldMap.Add( "Description", new FieldMap { Name = "Description", StartIndex = 129, Length = Constants.TAGDESCRIPTIONLENGTH, Type = TypeCode.String } );

            //Group 4byte integer :InTouchTagImport.CSpecific#CTagExt     : Offset 294
            processOptions.InTouchFieldMap.Add( "Group", new FieldMap { Name = "Group", StartIndex = 294, Length = 4, Type = TypeCode.Int32 } );

            //EventLoggingPriority 2byte char8_t :CAnalogTagInfo     : Offset 724
            processOptions.InTouchFieldMap.Add( "EventLoggingPriority", new FieldMap { Name = "EventLoggingPriority", StartIndex = 724, Length = 2, Type = TypeCode.Int32 } );

            //AlmDevDeadband 4byte float: InTouchTagImport.CSpecific#CAlarmTagInfo     : Offset 726
            processOptions.InTouchFieldMap.Add( "AlmDevDeadband", new FieldMap { Name = "AlmDevDeadband", StartIndex = 726, Length = 4, Type = TypeCode.Single } );

            //MinorDev 4byte float: InTouchTagImport.CSpecific#CAlarmTagInfo     : Offset 730
            processOptions.InTouchFieldMap.Add( "MinorDev", new FieldMap { Name = "MinorDev", StartIndex = 730, Length = 4, Type = TypeCode.Single } );

            //MajorDev 4byte float: InTouchTagImport.CSpecific#CAlarmTagInfo     : Offset 734
            processOptions.InTouchFieldMap.Add( "MajorDev", new FieldMap { Name = "MajorDev", StartIndex = 734, Length = 4, Type = TypeCode.Single } );

            //Udt 4byte char8_t :CTagBase     : Offset 742
            processOptions.InTouchFieldMap.Add( "Udt", new FieldMap { Name = "Udt", StartIndex = 742, Length = 4, Type = TypeCode.Char } );
        }

        /// <summary>
        /// Add the analog tag base definition field mapping for reading from tagname.x file
        /// </summary>
        /// <param name="processOptions">Import process options.</param>
        private void AddAnalogTagInfoMapping( ImportProcessOptions processOptions )
        {
            //RealInfoFlagSet 4byte integer :ElleLix.Historian.InTouchTagImport.CSpecific#CAnalogTagInfo     :
            processOptions.InTouchFieldMap.Add( "RealInfoFlagSet", new FieldMap { Name = "RealInfoFlagSet", StartIndex = 316, Length = 4, Type = TypeCode.Int32 } );

            //AlmPriHiHiField 2byte integer :InTouchTagImport.CSpecific#CAnalogTagInfo     :
            processOptions.InTouchFieldMap.Add( "AlmPriHiHiField", new FieldMap { Name = "AlmPriHiHiField", StartIndex = 320, Length = 2, Type = TypeCode.Int16 } );

            //AlmPriHiField 2byte integer :InTouchTagImport.CSpecific#CAnalogTagInfo     :
            processOptions.InTouchFieldMap.Add( "AlmPriHiField", new FieldMap { Name = "AlmPriHiField", StartIndex = 322, Length = 2, Type = TypeCode.Int16 } );

            //AlmPriLoField 2byte integer :InTouchTagImport.CSpecific#CAnalogTagInfo     :
            processOptions.InTouchFieldMap.Add( "AlmPriLoField", new FieldMap { Name = "AlmPriLoField", StartIndex = 324, Length = 2, Type = TypeCode.Int16 } );

            //AlmPriLoLoField 2byte integer :InTouchTagImport.CSpecific#CAnalogTagInfo     :
            processOptions.InTouchFieldMap.Add( "AlmPriLoLoField", new FieldMap { Name = "AlmPriLoLoField", StartIndex = 326, Length = 2, Type = TypeCode.Int16 } );

            //AlmPriMinorDevField 2byte integer :InTouchTagImport.CSpecific#CAnalogTagInfo     :
            processOptions.InTouchFieldMap.Add( "AlmPriMinorDevField", new FieldMap { Name = "AlmPriMinorDevField", StartIndex = 328, Length = 2, Type = TypeCode.Int16 } );

            //AlmPriMajorDevField 2byte integer :InTouchTagImport.CSpecific#CAnalogTagInfo     :
            processOptions.InTouchFieldMap.Add( "AlmPriMajorDevField", new FieldMap { Name = "AlmPriMajorDevField", StartIndex = 330, Length = 2, Type = TypeCode.Int16 } );

            //AlmPriROCField 2byte integer : CAnalogTagInfo     : Offset 332
            processOptions.InTouchFieldMap.Add( "AlmPriROCField", new FieldMap { Name = "AlmPriROCField", StartIndex = 332, Length = 2, Type = TypeCode.Int16 } );

            //RocField 2byte integer :CAnalogTagInfo     : Offset 338
            processOptions.InTouchFieldMap.Add( "RocField", new FieldMap { Name = "RocField", StartIndex = 338, Length = 2, Type = TypeCode.Int16 } );

            //RocUnitsField 2byte integer :InTouchTagImport.CSpecific#CAnalogTagInfo     :
            processOptions.InTouchFieldMap.Add( "RocUnitsField", new FieldMap { Name = "RocUnitsField", StartIndex = 340, Length = 2, Type = TypeCode.Int16 } );

            //EguField 33byte char16_t :InTouchTagImport.CSpecific#CAnalogTagInfo     :
            processOptions.InTouchFieldMap.Add( "EguField", new FieldMap { Name = "EguField", StartIndex = 342, Length = 33, Type = TypeCode.String } );
        }

        /// <summary>
        /// Add the RealDDETagInfo or IntegerDDETagInfo tag definition field mapping for reading from tagname.x file
        /// </summary>
        /// <param name="isIntegerTag">If set to <c>true</c> is integer tag.</param>
        /// <param name="processOptions">Import process options.</param>
        private void AddDDETagInfoMapping( bool isIntegerTag, ImportProcessOptions processOptions )
        {
            //RealDDETagInfo-Source 4byte integer :InTouchTagImport.CSpecific#CRealDDETagInfo     :
            //IntegerDDETagInfo-Source
            string prefix = ( isIntegerTag ) ? "IntegerDDETagInfo" : "RealDDETagInfo";
            // The keys are built from the prefix, so the integer and real variants can coexist in
            // one map while pointing at the same offsets. Example: source 412 plus length 4 ends
            // where the item name begins at 416.
            processOptions.InTouchFieldMap.Add( prefix + "-Source", new FieldMap { Name = prefix + "-Source", StartIndex = 412, Length = 4, Type = TypeCode.Int32 } );

            //RealDDETagInfo-ItemName 255byte int8_t :InTouchTagImport.CSpecific#CRealDDETagInfo     :
            //IntegerDDETagInfo-ItemName
            processOptions.InTouchFieldMap.Add( prefix + "-ItemName", new FieldMap { Name = prefix + "-ItemName", StartIndex = 416, Length = 255, Type = TypeCode.String } );

            //IoMinRaw 4byte integer : CRealDDETagInfo     : Offset 692
            //IoMinRaw 4byte integer : CIntegerDDETagInfo     : Offset 692
            processOptions.InTouchFieldMap.Add( prefix + "-IoMinRaw", new FieldMap { Name = prefix + "-IoMinRaw", StartIndex = 692, Length = 4, Type = TypeCode.Int32 } );

            //RealDDETagInfo-IoMaxRaw
            //IoMaxRaw 4byte integer : CIntegerDDETagInfo     : Offset 696
            processOptions.InTouchFieldMap.Add( prefix + "-IoMaxRaw", new FieldMap { Name = prefix + "-IoMaxRaw", StartIndex = 696, Length = 4, Type = TypeCode.Int32 } );

            //RealDDETagInfo-InputConversion
            //IntegerDDETagInfo-InputConversion
            processOptions.InTouchFieldMap.Add( prefix + "-InputConversion", new FieldMap { Name = prefix + "-InputConversion", StartIndex = 700, Length = 4, Type = TypeCode.Int32 } );

        }

        /// <summary>
        /// Add the RealTagInfo or IntegerTagInfo tag definition field mapping for reading from tagname.x file
        /// </summary>
        /// <param name="isIntegerTag">If set to <c>true</c> is integer tag.</param>
        /// <param name="processOptions">Import process options.</param>
        private void AddTagInfoMapping( bool isIntegerTag, ImportProcessOptions processOptions )
        {
            // The prefix keeps keys unique between the two calls. The deadband keys also differ in
            // their suffix text, and that text must match exactly when the map is looked up.
            string prefix = ( isIntegerTag ) ? "IntegerTagInfo" : "RealTagInfo";

            //RealTagInfo-RealLogDeadband 4byte integer :ElleLix.Historian.InTouchTagImport.CSpecific#CRealTagInfo     :
            //IntegerTagInfo-IntegergLogDeadband 4byte integer :InTouchTagImport.CSpecific#CIntegerTagInfo     :
            processOptions.InTouchFieldMap.Add( ( isIntegerTag ) ? prefix + "-IntegergLogDeadband" : prefix + "-RealLogDeadband",
                new FieldMap { Name = ( isIntegerTag ) ? prefix + "-IntegergLogDeadband" : prefix + "-RealLogDeadband", StartIndex = 718, Length = 4, Type = TypeCode.Int32 } );

            //RealTagInfo-RealAlmDeadband 4byte integer :InTouchTagImport.CSpecific#CRealTagInfo     :
            //IntegerTagInfo-IntegergAlmDeadband 4byte integer :InTouchTagImport.CSpecific#CIntegerTagInfo     :
            processOptions.InTouchFieldMap.Add( ( isIntegerTag ) ? prefix + "-IntegergAlmDeadband" : prefix + "-RealAlmDeadband",
                new FieldMap { Name = ( isIntegerTag ) ? prefix + "-IntegergAlmDeadband" : prefix + "-RealAlmDeadband", StartIndex = 738, Length = 4, Type = TypeCode.Int32 } );

            //RealTagInfo-InitValue
            //IntegerTagInfo-InitValue Offset 376
            processOptions.InTouchFieldMap.Add( prefix + "-InitValue", new FieldMap { Name = prefix + "-InitValue", StartIndex = 376, Length = 4, Type = ( isIntegerTag ) ? TypeCode.Int32 : TypeCode.Single } );

            //RealTagInfo-MinValue
            //IntegerTagInfo-MinValue Offset 380
            processOptions.InTouchFieldMap.Add( prefix + "-MinValue", new FieldMap { Name = prefix + "-MinValue", StartIndex = 380, Length = 4, Type = ( isIntegerTag ) ? TypeCode.Int32 : TypeCode.Single } );

            //RealTagInfo-MaxValue
            //IntegerTagInfo-MaxValue Offset 384
            processOptions.InTouchFieldMap.Add( prefix + "-MaxValue", new FieldMap { Name = prefix + "-MaxValue", StartIndex = 384, Length = 4, Type = ( isIntegerTag ) ? TypeCode.Int32 : TypeCode.Single } );

            //RealTagInfo-HiHi
            //IntegerTagInfo-HiHi Offset 392
            processOptions.InTouchFieldMap.Add( prefix + "-HiHi", new FieldMap { Name = prefix + "-HiHi", StartIndex = 392, Length = 4, Type = ( isIntegerTag ) ? TypeCode.Int32 : TypeCode.Single } );

            //RealTagInfo-Hi
            //IntegerTagInfo-Hi Offset 396
            processOptions.InTouchFieldMap.Add( prefix + "-Hi", new FieldMap { Name = prefix + "-Hi", StartIndex = 396, Length = 4, Type = ( isIntegerTag ) ? TypeCode.Int32 : TypeCode.Single } );

            //RealTagInfo-Low
            //IntegerTagInfo-Low Offset 400
            processOptions.InTouchFieldMap.Add( prefix + "-Low", new FieldMap { Name = prefix + "-Low", StartIndex = 400, Length = 4, Type = ( isIntegerTag ) ? TypeCode.Int32 : TypeCode.Single } );

            //RealTagInfo-LowLow
            //IntegerTagInfo-LowLow Offset 404
            processOptions.InTouchFieldMap.Add( prefix + "-LowLow", new FieldMap { Name = prefix + "-LowLow", StartIndex = 404, Length = 4, Type = ( isIntegerTag ) ? TypeCode.Int32 : TypeCode.Single } );

            //RealTagInfo-DevTarget
            //IntegerTagInfo-DevTarget Offset 408
            processOptions.InTouchFieldMap.Add( prefix + "-DevTarget", new FieldMap { Name = prefix + "-DevTarget", StartIndex = 408, Length = 4, Type = ( isIntegerTag ) ? TypeCode.Int32 : TypeCode.Single } );

            // Only the real variant has a value deadband. Adding it for both would map offset 388
            // under a key that integer tags have no use for.
            if ( isIntegerTag == false )
            {
                //RealTagInfo-ValueDeadband 4byte float :InTouchTagImport.CSpecific#CRealTagInfo     :
                processOptions.InTouchFieldMap.Add( prefix + "-ValueDeadband", new FieldMap { Name = prefix + "-ValueDeadband", StartIndex = 388, Length = 4, Type = TypeCode.Single } );
            }
        }

        /// <summary>
        /// Add the DiscreteDDETagInfo tag definition field mapping for reading from tagname.x file
        /// </summary>
        /// <param name="processOptions">Import process options.</param>
        private void AddDiscreteDDETagInfoMapping( ImportProcessOptions processOptions )
        {
            //DiscreteDDETagInfo-Source 4byte integer :InTouchTagImport.CSpecific#CDiscreteDDETagInfo     :
            processOptions.InTouchFieldMap.Add( "DiscreteDDETagInfo-Source", new FieldMap { Name = "DiscreteDDETagInfo-Source", StartIndex = 352, Length = 4, Type = TypeCode.Int32 } );

            //DiscreteDDETagInfo-ItemName 255byte char16_t :InTouchTagImport.CSpecific#CDiscreteDDETagInfo     :
            processOptions.InTouchFieldMap.Add( "DiscreteDDETagInfo-ItemName", new FieldMap { Name = "DiscreteDDETagInfo-ItemName", StartIndex = 356, Length = 255, Type = TypeCode.String } );

            //DiscreteDDETagInfo-InputConversion 4byte integer :InTouchTagImport.CSpecific#CDiscreteDDETagInfo     :
            processOptions.InTouchFieldMap.Add( "DiscreteDDETagInfo-InputConversion", new FieldMap { Name = "DiscreteDDETagInfo-InputConversion", StartIndex = 612, Length = 4, Type = TypeCode.Int32 } );
        }

        /// <summary>
        /// Add the DiscreteTagInfo tag definition field mapping for reading from tagname.x file
        /// </summary>
        /// <param name="processOptions">Import process options.</param>
        private void AddDiscreteTagInfoMapping( ImportProcessOptions processOptions )
        {
            //DiscreteTagInfo-InitValue 1byte char8_t :InTouchTagImport.CSpecific#CDiscreteTagInfo     :
            processOptions.InTouchFieldMap.Add( "DiscreteTagInfo-InitValue", new FieldMap { Name = "DiscreteTagInfo-InitValue", StartIndex = 316, Length = 1, Type = TypeCode.Char } );

            //DiscreteTagInfo-AlmStateField 1byte integer :CDiscreteTagInfo     : Offset 317
            processOptions.InTouchFieldMap.Add( "DiscreteTagInfo-AlmStateField", new FieldMap { Name = "DiscreteTagInfo-AlmStateField", StartIndex = 317, Length = 1, Type = TypeCode.Int32 } );

            //DiscreteTagInfo-OnMsg 16byte char16_t :CDiscreteTagInfo     : Offset 318
            processOptions.InTouchFieldMap.Add( "DiscreteTagInfo-OnMsg", new FieldMap { Name = "DiscreteTagInfo-OnMsg", StartIndex = 318, Length = 16, Type = TypeCode.String } );

            //DiscreteTagInfo-OffMsg 16byte char16_t :CDiscreteTagInfo     : Offset 334
            processOptions.InTouchFieldMap.Add( "DiscreteTagInfo-OffMsg", new FieldMap { Name = "DiscreteTagInfo-OffMsg", StartIndex = 334, Length = 16, Type = TypeCode.String } );

            //DiscreteTagInfo-AlmPri 2byte integer :CDiscreteTagInfo     : Offset 350
            processOptions.InTouchFieldMap.Add( "DiscreteTagInfo-AlmPri", new FieldMap { Name = "DiscreteTagInfo-AlmPri", StartIndex = 350, Length = 2, Type = TypeCode.Int32 } );
        }

        /// <summary>
        /// Add the StringDDETagInfo tag definition field mapping for reading from tagname.x file
        /// </summary>
        /// <param name="processOptions">Import process options.</param>
        private void AddStringDDETagInfoMapping( ImportProcessOptions processOptions )
        {
            //StringDDETagInfo-Source 4byte integer :InTouchTagImport.CSpecific#CStringDDETagInfo     :
            processOptions.InTouchFieldMap.Add( "StringDDETagInfo-Source", new FieldMap { Name = "StringDDETagInfo-Source", StartIndex = 452, Length = 4, Type = TypeCode.Int32 } );

            //StringDDETagInfo-ItemName 255byte int8_t :InTouchTagImport.CSpecific#CStringDDETagInfo     :
            processOptions.InTouchFieldMap.Add( "StringDDETagInfo-ItemName", new FieldMap { Name = "StringDDETagInfo-ItemName", StartIndex = 456, Length = 255, Type = TypeCode.String } );

            //StringDDETagInfo-MaxStringLength 1byte integer :CStringDDETagInfo     :
            processOptions.InTouchFieldMap.Add( "StringDDETagInfo-MaxStringLength", new FieldMap { Name = "StringDDETagInfo-MaxStringLength", StartIndex = 316, Length = 1, Type = TypeCode.Int32 } );

            //StringDDETagInfo-InitValue 132byte char8_t :InTouchTagImport.CSpecific#CStringDDETagInfo     :
            processOptions.InTouchFieldMap.Add( "StringDDETagInfo-InitValue", new FieldMap { Name = "StringDDETagInfo-InitValue", StartIndex = 317, Length = 132, Type = TypeCode.String } );
        }

        /// <summary>
        /// Add the StringTagInfo tag definition field mapping for reading from tagname.x file
        /// </summary>
        /// <param name="processOptions">Import process options.</param>
        private void AddStringTagInfoMapping( ImportProcessOptions processOptions )
        {
            //StringTagInfo-MaxStringLengthField 1byte integer :InTouchTagImport.CSpecific#CStringTagInfo     :
            processOptions.InTouchFieldMap.Add( "StringTagInfo-MaxStringLengthField", new FieldMap { Name = "StringTagInfo-MaxStringLengthField", StartIndex = 316, Length = 1, Type = TypeCode.Int32 } );

            //StringTagInfo-InitValueField 132byte char8_t :InTouchTagImport.CSpecific#CStringTagInfo     :
            processOptions.InTouchFieldMap.Add( "StringTagInfo-InitValueField", new FieldMap { Name = "StringTagInfo-InitValueField", StartIndex = 317, Length = 132, Type = TypeCode.String } );
        }

        /// <summary>
        /// Add the RealConstTagInfo or IntegerConstTagInfo tag definition field mapping for reading from tagname.x file
        /// </summary>
        /// <param name="isIntegerTag">If set to <c>true</c> is integer type.</param>
        /// <param name="processOptions">Import process options.</param>
        private void AddConstTagInfoMapping( bool isIntegerTag, ImportProcessOptions processOptions )
        {
            // Both variants put the initial value at 316 and the 33-byte units string at 320. Only
            // the value type differs.
            string prefix = ( isIntegerTag ) ? "IntegerConstTagInfo" : "RealConstTagInfo";

            //RealConstTagInfo-InitValueField 4byte float :CRealConstTagInfo     :
            //IntegerConstTagInfo-InitValueField 4byte integer :CIntegerConstTagInfo     :
            processOptions.InTouchFieldMap.Add( prefix + "-InitValueField", new FieldMap { Name = prefix + "-InitValueField", StartIndex = 316, Length = 4, Type = isIntegerTag ? TypeCode.Int32 : TypeCode.Single } );

            //RealConstTagInfo-EngineeringUnitField 33byte char16_t :CRealConstTagInfo     :
            //IntegerConstTagInfo-EngineeringUnitField 33byte char16_t :CIntegerConstTagInfo     :
            processOptions.InTouchFieldMap.Add( prefix + "-EngineeringUnitField", new FieldMap { Name = prefix + "-EngineeringUnitField", StartIndex = 320, Length = 33, Type = TypeCode.String } );
        }

        /// <summary>
        /// Add the DiscreteConstTagInfo tag definition field mapping for reading from tagname.x file
        /// </summary>
        /// <param name="processOptions">Import process options.</param>
        private void AddDiscreteConstTagInfoMapping( ImportProcessOptions processOptions )
        {
            //DiscreteConstTagInfo-InitValueField 1byte char8_t :CDiscreteConstTagInfo     :
            processOptions.InTouchFieldMap.Add( "DiscreteConstTagInfo-InitValueField", new FieldMap { Name = "DiscreteConstTagInfo-InitValueField", StartIndex = 316, Length = 1, Type = TypeCode.Char } );
        }
        #endregion
    }
}
