namespace ElleLix.Historian.InTouchTagImport.Tags
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Class to return the TagInformation based on the internal type read from the tag file
    /// </summary>
    internal static class TagFactory
    {
        #region Declarations
        /// <summary>
        /// Backing field of the list of tag names
        /// </summary>
        private static List<string> tagNamesField;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the order of tag filter selected
        /// </summary>
        public static TagFilters TagFiltersSelected { get; set; }

        /// <summary>
        /// Gets the list of tag names
        /// </summary>
        public static List<string> TagNames
        {
            get
            {
                // Created on first use. Entries are only appended, one per record passed to
                // CreateTag, so a tag's one-based Group value indexes this list in file order.
                if (tagNamesField == null)
                {
                    tagNamesField = new List<string>();
                }

                return tagNamesField;
            }
        }

        /// <summary>
        /// Gets or sets the count of tags skipped and not imported
        /// </summary>
        public static uint TotalNumberOfTagsNotImported { get; set; }

        /// <summary>
        /// Gets or sets the count of tags skipped and not imported
        /// </summary>
        public static uint TotalNumberOfTagsUnHandled { get; set; }
        #endregion

        #region Factory Methods
        /// <summary>
        /// Returns the corresponding TagInfo object matching the internal Type id in the file
        /// </summary>
        /// <param name="tagBuffer">Byte Array</param>
        /// <param name="processOptions">Import Options</param>
        /// <returns>TagInfo object</returns>
        internal static TagInfo CreateTag(Byte[] tagBuffer, ImportProcessOptions processOptions)
        {
            try
            {
                // Type resolution includes the filter checks, so a record that fails a filter
                // comes back as DontWriteToConfig and yields null here.
                TagType tagTypeInfo = GetTagTypeInfo(tagBuffer, processOptions);

                // Update the TagNames list
                FieldMap nameField = processOptions.InTouchFieldMap["Name"];
                string tagName = tagBuffer.GetData<string>(nameField.Type, nameField.StartIndex, nameField.Length);
                // Every record adds its name before its type decides anything, including records
                // that are skipped. Adding only imported names would shift every Group index that
                // follows.
                TagNames.Add(tagName);

                TagInfo returnObj = null;
                switch (tagTypeInfo)
                {
                    // This method raises both totals together. A record with an empty name also
                    // lands here, through DontWriteToConfig.
                    case TagType.Unhandled:
                    case TagType.DontWriteToConfig:
                        TotalNumberOfTagsNotImported++;
                        TotalNumberOfTagsUnHandled++;
                        break;

                    case TagType.IntgDDEIOInfo:
                        returnObj = new IntegerDDETagInfo(tagBuffer, processOptions.InTouchFieldMap);
                        break;

                    case TagType.RealDDEIOInfo:
                        returnObj = new RealDDETagInfo(tagBuffer, processOptions.InTouchFieldMap);
                        break;

                    case TagType.IntgVarInfo:
                        returnObj = new IntegerTagInfo(tagBuffer, processOptions.InTouchFieldMap);
                        break;

                    case TagType.RealVarInfo:
                        returnObj = new RealTagInfo(tagBuffer, processOptions.InTouchFieldMap);
                        break;

                    case TagType.DiscDDEIOInfo:
                        returnObj = new DiscreteDDETagInfo(tagBuffer, processOptions.InTouchFieldMap);
                        break;

                    case TagType.DiscVarInfo:
                        returnObj = new DiscreteTagInfo(tagBuffer, processOptions.InTouchFieldMap);
                        break;

                    case TagType.StrgDDEIOInfo:
                        returnObj = new StringDDETagInfo(tagBuffer, processOptions.InTouchFieldMap);
                        break;

                    case TagType.StrgInfo:
                        returnObj = new StringTagInfo(tagBuffer, processOptions.InTouchFieldMap);
                        break;

                    case TagType.IntgConstInfo:
                        returnObj = new IntegerConstTagInfo(tagBuffer, processOptions.InTouchFieldMap);
                        break;

                    case TagType.RealConstInfo:
                        returnObj = new RealConstTagInfo(tagBuffer, processOptions.InTouchFieldMap);
                        break;

                    case TagType.DiscConstInfo:
                        returnObj = new DiscreteConstTagInfo(tagBuffer, processOptions.InTouchFieldMap);
                        break;
                }

                // Null for skipped records and for types with no case above (Unknown, HistInfo,
                // AlmGrpInfo). Those last three are counted in neither total.
                return returnObj;
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Gets the Tag Type based on the InTouch Tag definition type and model information settings (logged, in, out)
        /// </summary>
        /// <param name="tagBuffer">Byte Array</param>
        /// <param name="processOptions">Options selected for tag currently being imported</param>
        /// <returns>Type of Tag <see cref="T:TagType"/></returns>
        internal static TagType GetTagTypeInfo(Byte[] tagBuffer, ImportProcessOptions processOptions)
        {
            try
            {
                FieldMap field = processOptions.InTouchFieldMap["TagType"];
                // Both codes are read before the switch. The I/O type only matters for the In and
                // Out cases.
                Int16 InTouchType_Field = tagBuffer.GetData<Int16>(field.Type, field.StartIndex);

                field = processOptions.InTouchFieldMap["TagIOType"];
                Int16 InTouchIOType_Field = tagBuffer.GetData<Int16>(field.Type, field.StartIndex);

                TagType tagTypeInfo;
                // Any code outside the listed values becomes Unknown rather than throwing. In and
                // Out codes of one data type map alike. Only an I/O type of 2 selects the DDE
                // variant; every other value selects the memory variant.
                switch ((TagTypeCode)InTouchType_Field)
                {
                    case TagTypeCode.CI_DSC_IN:
                    case TagTypeCode.CI_DSC_OUT:
                        // I/O Discrete - InTouch_InOut = 2 - DDE, 1 = InOut
                        tagTypeInfo = InTouchIOType_Field == Constants.IOTYPEDDE ? TagType.DiscDDEIOInfo : TagType.DiscVarInfo; 
                        break;

                    case TagTypeCode.CI_DSC_VAR:
                        tagTypeInfo = TagType.DiscVarInfo;
                        break;                   
                    
                    case TagTypeCode.CI_DSC_CON:
                        tagTypeInfo = TagType.DiscConstInfo;
                        break;

                    case TagTypeCode.CI_INT_IN:
                    case TagTypeCode.CI_INT_OUT:
                        // I/O Integer - InTouch_InOut = 2 - DDE, 1 = InOut
                        tagTypeInfo = InTouchIOType_Field == Constants.IOTYPEDDE ? TagType.IntgDDEIOInfo : TagType.IntgVarInfo;
                        break;

                    case TagTypeCode.CI_INT_VAR:
                        tagTypeInfo = TagType.IntgVarInfo;
                        break;

                    case TagTypeCode.CI_INT_CON:
                        tagTypeInfo = TagType.IntgConstInfo;
                        break;

                    case TagTypeCode.CI_FLT_IN:
                    case TagTypeCode.CI_FLT_OUT:
                        // I/O Real - InTouch_InOut = 2 - DDE, 1 = InOut
                        tagTypeInfo = InTouchIOType_Field == Constants.IOTYPEDDE ? TagType.RealDDEIOInfo : TagType.RealVarInfo;
                        break;

                    case TagTypeCode.CI_FLT_VAR:
                        tagTypeInfo = TagType.RealVarInfo;
                        break;

                    case TagTypeCode.CI_FLT_CON:
                        tagTypeInfo = TagType.RealConstInfo;
                        break;

                    case TagTypeCode.CI_MSG_IN:
                    case TagTypeCode.CI_MSG_OUT:
                        // I/O Message - InTouch_InOut = 2 - DDE, 1 = InOut
                        tagTypeInfo = InTouchIOType_Field == Constants.IOTYPEDDE ? TagType.StrgDDEIOInfo : TagType.StrgInfo;
                        break;

                    case TagTypeCode.CI_MSG_VAR:
                    // A message constant maps to the plain string type, not to a constant type, so
                    // the memory-tag filter treats it as a memory tag.
                    case TagTypeCode.CI_MSG_CON:
                        tagTypeInfo = TagType.StrgInfo;
                        break;

                    case TagTypeCode.CI_HIST:
                        tagTypeInfo = TagType.HistInfo;
                        break;

                    case TagTypeCode.CI_ALM_GRP:
                    case TagTypeCode.CI_GRP_MASK:
                    case TagTypeCode.CI_LOGIC:
                    case TagTypeCode.CI_WINDOW:
                    case TagTypeCode.CI_DDENODE:
                    case TagTypeCode.CI_TAGID:
                    case TagTypeCode.CI_INDIRECT_DISC:
                    case TagTypeCode.CI_INDIRECT_ANLG:
                    case TagTypeCode.CI_INDIRECT_MSG:
                        tagTypeInfo = TagType.Unhandled;
                        break;

                    default:
                        tagTypeInfo = TagType.Unknown;
                        break;
                }
                
                // Every result passes through the filters, including Unhandled and Unknown, and
                // may come back as DontWriteToConfig.
                return ValidateToInSQL(tagBuffer, tagTypeInfo, processOptions);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Sets the ToInSQL flag based on the input filters
        /// </summary>
        /// <param name="tagBuffer">Tag byte array buffer</param>
        /// <param name="tagTypeInfo">type info of tag</param>
        /// <param name="processOptions">import options selected</param>
        /// <returns><see cref="T:TagType"/></returns>
        private static TagType ValidateToInSQL(Byte[] tagBuffer, TagType tagTypeInfo, ImportProcessOptions processOptions)
        {
            try
            {
                // These return before the name and filter checks, so they are never turned into
                // DontWriteToConfig.
                if (tagTypeInfo == TagType.AlmGrpInfo || tagTypeInfo == TagType.HistInfo)
                {
                    // AlmGrp and Hist not supported, default to false not to break any parsing
                    return tagTypeInfo;
                }

                FieldMap field = processOptions.InTouchFieldMap["Name"];
                string name = tagBuffer.GetData<string>(field.Type, field.StartIndex, field.Length);
                // Checked ahead of every filter, so a record with no name is skipped even when all
                // tags are selected.
                if (string.IsNullOrEmpty(name))
                {
                    return TagType.DontWriteToConfig;
                }

                field = processOptions.InTouchFieldMap["CardinalValue2"];
                // BitArray numbers bits from the least significant bit of the first byte, and
                // GetBytes gives little-endian bytes on Windows. Index n is therefore bit n of the
                // value: a value of 5 sets indexes 0 and 2.
                BitArray cardinalValue2 = new BitArray(BitConverter.GetBytes(tagBuffer.GetData<Int32>(field.Type, field.StartIndex)));

                bool iseventOrHistLoggingenabled = cardinalValue2[0];
                bool useTagAsItem = cardinalValue2[2];

                // The all-tags filter decides on its own and returns in both branches. The system,
                // plant I/O and memory filters below apply only when it is off. Under it, names
                // starting with $ and constants pass as well.
                if (processOptions.Filters.AllTags)
                {
                    if (!processOptions.Filters.AllTagsLogged)
                    {
                        return tagTypeInfo; // allow tags even with logging turned off
                    }
                    else
                    {
                        // && binds tighter than ||, so this reads: logging enabled, or a string
                        // type with use-tag-as-item set.
                        if (iseventOrHistLoggingenabled || 
                            (tagTypeInfo == TagType.StrgInfo || tagTypeInfo == TagType.StrgDDEIOInfo) && useTagAsItem)
                        {
                            // string tags don't have logged checkbox hence make that as an exception
                            // either tags logged for history etc where IsEventLogged = true or UseTagAsItem=true for string tags
                            return tagTypeInfo;
                        }
                        else
                        {
                            // tags with logging not enabled, hence not to import to OPCHDA 
                            return TagType.DontWriteToConfig;
                        }

                    }
                }

                // A $ name is decided here by the system filter alone and never reaches the plant
                // I/O or memory checks. The comparison is culture-sensitive.
                if (name.StartsWith("$", StringComparison.CurrentCulture))            // Check if its a System/Special Tag
                {
                    if (processOptions.Filters.SystemTags)
                    {
                        return tagTypeInfo;
                    }
                    else
                    {
                        return TagType.DontWriteToConfig;
                    }
                }

                // Only the four DDE types are considered here. Other types fall through to the
                // memory check.
                if (processOptions.Filters.PlantIOTags)
                {
                    if (tagTypeInfo == TagType.IntgDDEIOInfo || tagTypeInfo == TagType.RealDDEIOInfo
                        || tagTypeInfo == TagType.DiscDDEIOInfo || tagTypeInfo == TagType.StrgDDEIOInfo)
                    {
                        if (!processOptions.Filters.PlantIOTagsLogged)
                        {
                            return tagTypeInfo;
                        }
                        else
                        {
                            if (iseventOrHistLoggingenabled || (tagTypeInfo == TagType.StrgDDEIOInfo && useTagAsItem))      // string tags don't have logged checkbox hence make that as an exception
                            {
                                return tagTypeInfo;
                            }
                            else
                            {
                                return TagType.DontWriteToConfig;
                            }
                        }
                    }
                }

                // Only the four memory types are considered here. Constants, Unhandled and Unknown
                // reach the final return and are skipped.
                if (processOptions.Filters.MemoryTags)
                {
                    if (tagTypeInfo == TagType.IntgVarInfo || tagTypeInfo == TagType.RealVarInfo ||
                        tagTypeInfo == TagType.DiscVarInfo || tagTypeInfo == TagType.StrgInfo)
                    {
                        if (!processOptions.Filters.MemoryTagsLogged)
                        {
                            return tagTypeInfo;
                        }
                        else
                        {
                            if (iseventOrHistLoggingenabled || (tagTypeInfo == TagType.StrgInfo && useTagAsItem))  // string tags don't have logged checkbox hence make that as an exception
                            {
                                return tagTypeInfo;
                            }
                            else
                            {
                                return TagType.DontWriteToConfig;
                            }
                        }
                    }
                }

                // Default when no selected filter claims the tag.
                return TagType.DontWriteToConfig;
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }
}
