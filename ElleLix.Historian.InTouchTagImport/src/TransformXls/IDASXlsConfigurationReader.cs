/*
 * Turns the first worksheet of an XLS workbook into an XML tag import configuration.
 * ReadSpreadsheet pulls non-blank rows into strings keyed by zero-based row and column index,
 * keeping the first row apart as the header; MapColumnsOfSpreadsheet turns header texts into
 * column types; ValidateSpreadsheet checks each data row and throws on the first bad cell.
 * Validate stops there, while Transform repeats those steps, then groups rows into IO drivers per
 * computer, IO servers per computer and application, and topics per topic name, adds one tag per
 * row, and serializes the IDASConfigurationInfo to the output file. The public methods turn
 * exceptions into false plus a message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using ElleLix.Historian.InTouchTagImport.IDASConfiguration;
using ElleLix.Historian.InTouchTagImport.Properties;
using ElleLix.Historian.InTouchTagImport.TransformXml;
using NPOI.HSSF.UserModel;
using NPOI.SS.Formula.Eval;
using NPOI.SS.UserModel;

namespace ElleLix.Historian.InTouchTagImport.TransformXls
{
    public static partial class IDASXlsConfigurationReader
    {
        /// <summary>
        /// Header texts are looked up after ToUpperInvariant, so every key here must stay upper
        /// case for the default ordinal comparer to match. Each column is listed both bare and with
        /// the "NS1:" prefix, so "TagName" and "ns1:TagName" both map to TagName. A header that
        /// matches no key becomes UserPrivate in MapColumnsOfSpreadsheet rather than causing an
        /// error.
        /// </summary>
        private static readonly Dictionary<string, IDASXlsColumnType> MapOfColumnNames
            = new Dictionary<string, IDASXlsColumnType>
            {
                {"NS1:TAGNAME", IDASXlsColumnType.TagName},
                {"TAGNAME", IDASXlsColumnType.TagName},
                {"NS1:DESCRIPTION", IDASXlsColumnType.Description},
                {"DESCRIPTION", IDASXlsColumnType.Description},
                {"NS1:TAGTYPE", IDASXlsColumnType.TagType},
                {"TAGTYPE", IDASXlsColumnType.TagType},
                {"NS1:ENGINEERINGUNIT", IDASXlsColumnType.EngineeringUnit},
                {"ENGINEERINGUNIT", IDASXlsColumnType.EngineeringUnit},
                {"NS1:MINEU", IDASXlsColumnType.MinEU},
                {"MINEU", IDASXlsColumnType.MinEU},
                {"NS1:MAXEU", IDASXlsColumnType.MaxEU},
                {"MAXEU", IDASXlsColumnType.MaxEU},
                {"NS1:COMPUTERNAME", IDASXlsColumnType.ComputerName},
                {"COMPUTERNAME", IDASXlsColumnType.ComputerName},
                {"NS1:APPLICATIONNAME", IDASXlsColumnType.ApplicationName},
                {"APPLICATIONNAME", IDASXlsColumnType.ApplicationName},
                {"NS1:TOPICNAME", IDASXlsColumnType.TopicName},
                {"TOPICNAME", IDASXlsColumnType.TopicName},
                {"NS1:ITEMNAME", IDASXlsColumnType.ItemName},
                {"ITEMNAME", IDASXlsColumnType.ItemName},
                {"NS1:STORAGERATESECS", IDASXlsColumnType.StorageRateSecs},
                {"STORAGERATESECS", IDASXlsColumnType.StorageRateSecs},
                {"NS1:STORAGETYPE", IDASXlsColumnType.StorageType},
                {"STORAGETYPE", IDASXlsColumnType.StorageType},
                {"NS1:ROLLOVERVALUE", IDASXlsColumnType.RolloverValue},
                {"ROLLOVERVALUE", IDASXlsColumnType.RolloverValue},
                {"NS1:INTERPOLATION", IDASXlsColumnType.Interpolation},
                {"INTERPOLATION", IDASXlsColumnType.Interpolation},
                {"NS1:DEADBANDTYPE", IDASXlsColumnType.DeadbandType},
                {"DEADBANDTYPE", IDASXlsColumnType.DeadbandType},
                {"NS1:VALUEDEADBAND", IDASXlsColumnType.ValueDeadband},
                {"VALUEDEADBAND", IDASXlsColumnType.ValueDeadband},
                {"NS1:TIMEDEADBANDMSECS", IDASXlsColumnType.TimeDeadbandMSecs},
                {"TIMEDEADBANDMSECS", IDASXlsColumnType.TimeDeadbandMSecs},
                {"NS1:RATEDEADBAND", IDASXlsColumnType.RateDeadband},
                {"RATEDEADBAND", IDASXlsColumnType.RateDeadband},
                {"NS1:SERVERTIMESTAMP", IDASXlsColumnType.ServerTimeStamp},
                {"SERVERTIMESTAMP", IDASXlsColumnType.ServerTimeStamp},
                {"NS1:LATEDATA", IDASXlsColumnType.LateData},
                {"LATEDATA", IDASXlsColumnType.LateData},
                {"NS1:TIMEOUTMSECS", IDASXlsColumnType.TimeOutMSecs},
                {"TIMEOUTMSECS", IDASXlsColumnType.TimeOutMSecs},
                {"NS1:PUBLISHERBUFFERMEMORY", IDASXlsColumnType.PublisherBufferMemory},
                {"PUBLISHERBUFFERMEMORY", IDASXlsColumnType.PublisherBufferMemory},
                {"NS1:PUBLISHERLATEPACKETS", IDASXlsColumnType.PublisherLatePackets},
                {"PUBLISHERLATEPACKETS", IDASXlsColumnType.PublisherLatePackets},
                {
                    "NS1:PUBLISHERSTOREFORWARDTHRESHOLDMB",
                    IDASXlsColumnType.PublisherStoreForwardThresholdMB
                },
                {"PUBLISHERSTOREFORWARDTHRESHOLDMB", IDASXlsColumnType.PublisherStoreForwardThresholdMB},
                {"NS1:PUBLISHERSTOREFORWARDSECS", IDASXlsColumnType.PublisherStoreForwardSecs},
                {"PUBLISHERSTOREFORWARDSECS", IDASXlsColumnType.PublisherStoreForwardSecs},
                {"NS1:PUBLISHERSTOREFORWARDPATH", IDASXlsColumnType.PublisherStoreForwardPath},
                {"PUBLISHERSTOREFORWARDPATH", IDASXlsColumnType.PublisherStoreForwardPath},
                {"NS1:PUBLISHERPROCESSINGSECS", IDASXlsColumnType.PublisherProcessingSecs},
                {"PUBLISHERPROCESSINGSECS", IDASXlsColumnType.PublisherProcessingSecs},
                {"NS1:PUBLISHERIDLESECS", IDASXlsColumnType.PublisherIdleSecs},
                {"PUBLISHERIDLESECS", IDASXlsColumnType.PublisherIdleSecs},
                {"NS1:SUITELINKTIMESYNCSECS", IDASXlsColumnType.SuiteLinkTimeSyncSecs},
                {"SUITELINKTIMESYNCSECS", IDASXlsColumnType.SuiteLinkTimeSyncSecs},
                {"NS1:SUITELINKTIMESYNCENABLED", IDASXlsColumnType.SuiteLinkTimeSyncEnabled},
                {"SUITELINKTIMESYNCENABLED", IDASXlsColumnType.SuiteLinkTimeSyncEnabled},
                {"NS1:MINRAW", IDASXlsColumnType.MinRaw},
                {"MINRAW", IDASXlsColumnType.MinRaw},
                {"NS1:MAXRAW", IDASXlsColumnType.MaxRaw},
                {"MAXRAW", IDASXlsColumnType.MaxRaw},
                {"NS1:MESSAGEOFF", IDASXlsColumnType.MessageOff},
                {"MESSAGEOFF", IDASXlsColumnType.MessageOff},
                {"NS1:MESSAGEON", IDASXlsColumnType.MessageOn},
                {"MESSAGEON", IDASXlsColumnType.MessageOn}
            };

        /// <summary>
        /// Runs the same read, map and validate chain as Transform but builds and writes nothing.
        /// The result is true only when every data row passed; any exception, whether from opening
        /// the file, reading cells or a failed rule, ends up as false with its message.
        /// </summary>
        public static bool Validate(string excelPath, out string errorMessage)
        {
            try
            {
                // An out parameter must be assigned on every path, and an empty string is what
                // callers see when the sheet passed.
                errorMessage = string.Empty;

                // The order matters: mapping needs the header that the read fills, and validation
                // needs both the column map and the row data.
                ReadSpreadsheet(
                    excelPath, out var header, out var spreadsheet, out var firstRow, out var lastRow);
                MapColumnsOfSpreadsheet(header, out var orderOfColumns);
                ValidateSpreadsheet(orderOfColumns, spreadsheet, firstRow, lastRow);
                return true;
            }
            catch (Exception e)
            {
                // Only the message is passed back, unlike the public Transform, which passes the
                // full exception text.
                errorMessage = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Copies the arguments into an ImportProcessOptions and hands it to the internal
        /// Transform. A zero number or an empty string counts as not given and leaves the value
        /// that ImportProcessOptions already holds, so an explicit 0 can't replace a nonzero
        /// default. Any exception from reading, validating, serializing or writing is caught and
        /// reported as false.
        /// </summary>
        public static bool Transform(
            string importFilePath,
            string connectionDetails,
            int bufferMemory,
            string nodeName,
            string storeForwardPath,
            int storeForwardDuration,
            int storeForwardThreshold,
            string outputFolder,
            string outputFileName,
            out string errorMessage)
        {
            try
            {
                errorMessage = string.Empty;
                // Only the import path is set for sure; the other options keep their defaults
                // unless the matching argument below is given.
                var processOptions = new ImportProcessOptions {ImportFilePath = importFilePath};

                if (!string.IsNullOrEmpty(nodeName))
                {
                    processOptions.NodeName = nodeName;
                }

                // Zero is the not-given marker here, matching how the internal Transform treats a
                // zero buffer size read from the sheet.
                if (bufferMemory != 0)
                {
                    processOptions.HistorianParameters.BufferMemory = bufferMemory;
                }

                if (!string.IsNullOrEmpty(storeForwardPath))
                {
                    processOptions.HistorianParameters.StoreForwardPath = storeForwardPath;
                }

                if (storeForwardDuration != 0)
                {
                    processOptions.HistorianParameters.StoreForwardDuration = storeForwardDuration;
                }

                if (storeForwardThreshold != 0)
                {
                    processOptions.HistorianParameters.StoreForwardThreshold = storeForwardThreshold;
                }

                // Set even when null or blank; the internal Transform only treats non-whitespace
                // text as a connection to use.
                processOptions.HistorianParameters.ConnectionDetails = connectionDetails;

                if (!string.IsNullOrEmpty(outputFolder))
                {
                    processOptions.OutputFolder = outputFolder;
                }

                if (!string.IsNullOrEmpty(outputFileName))
                {
                    processOptions.OutputFileName = outputFileName;
                }

                // Its return value is passed straight through; a failure inside it surfaces as an
                // exception rather than false.
                return Transform(processOptions);
            }
            catch (Exception e)
            {
                // ToString carries the exception type and stack trace as well as the message, so
                // this text is longer than what Validate returns.
                errorMessage = e.ToString();
                return false;
            }
        }

        /// <summary>
        /// Builds the configuration tree row by row and writes it as XML. Exceptions are not caught
        /// here: a validation error stops the method before any object is built or any file is
        /// opened. Drivers, servers and topics are created on the first row that names them, so
        /// their settings come from that row and later rows only add tags under them.
        /// </summary>
        internal static bool Transform(ImportProcessOptions processOptions)
        {
            // The same three steps as Validate run first, so everything below can rely on each
            // data row having passed the checks in ValidateSpreadsheet.
            ReadSpreadsheet(
                processOptions.ImportFilePath, out var header, out var spreadsheet, out var firstRow, out var lastRow);
            MapColumnsOfSpreadsheet(header, out var orderOfColumns);
            ValidateSpreadsheet(orderOfColumns, spreadsheet, firstRow, lastRow);

            // assign some index for sasSrcId
            var srcId = 1;
            // Becomes true when connection details are given; then new drivers get no ServerName
            // of their own.
            var useExternal = false;

            // The root object that is serialized at the end; drivers are added to it as new
            // computer names appear.
            var configurationInfo = new IDASConfigurationInfo();

            // configuration manager
            if (!string.IsNullOrWhiteSpace(processOptions.HistorianParameters.ConnectionDetails))
            {
                // Whitespace-only details count as absent, so ServerConfiguration stays unset and
                // each driver names itself as server.
                useExternal = true;
                configurationInfo.ServerConfiguration = processOptions.HistorianParameters.ConnectionDetails;
            }

            // Starts after the header row; indices are the zero-based sheet row numbers used as
            // keys by ReadSpreadsheet.
            for (var i = firstRow + 1; i <= lastRow; i++)
            {
                // Rows that were null or held only blank cells were never stored, so gaps in the
                // index are expected.
                if (!spreadsheet.TryGetValue(i, out var row))
                {
                    continue;
                }

                // Builds a column-type to text map for this row; a cell with no stored value
                // becomes an empty string, so the GetColumnValue defaults below apply. If two
                // header columns map to the same type, the one enumerated later overwrites the
                // earlier value.
                var columns = new Dictionary<IDASXlsColumnType, string>();
                foreach (var col in orderOfColumns)
                {
                    if (!row.TryGetValue(col.Key, out var columnValue))
                    {
                        columnValue = string.Empty;
                    }

                    columns[col.Value] = columnValue;
                }

                // A blank or missing computer name falls back to the NodeName option. The
                // upper-cased copy is used only for matching; the stored names keep the sheet's
                // casing.
                var computerName = GetColumnValue(columns, IDASXlsColumnType.ComputerName, processOptions.NodeName)
                   .ToUpperInvariant();
                // Application and topic names are upper-cased for the same matching purpose; the
                // server and topic objects store the original text.
                var applicationName = GetColumnValue(columns, IDASXlsColumnType.ApplicationName)
                   .ToUpperInvariant();
                var topicName = GetColumnValue(columns, IDASXlsColumnType.TopicName)
                   .ToUpperInvariant();

                // IODriverName if not exists
                var driverInfo =
                    configurationInfo.IODrivers.Where(
                        s => s.Name.Equals(computerName, StringComparison.OrdinalIgnoreCase))
                       .FirstOrDefault();

                // Driver settings are read only from the first row of each computer. For example,
                // if two rows name computer NODE1 and the second has buffer memory 64, that 64 is
                // ignored because the driver already exists.
                if (driverInfo == null)
                {
                    driverInfo = new IODriverInfo
                    {
                        Name = computerName,
                        BufferMemory = AsInt(GetColumnValue(columns, IDASXlsColumnType.PublisherBufferMemory)),
                        LatePacketsHandling = AsBool(GetColumnValue(columns, IDASXlsColumnType.PublisherLatePackets)),
                        MinMBThreshold = AsInt(
                            GetColumnValue(columns, IDASXlsColumnType.PublisherStoreForwardThresholdMB)),
                        StoreForwardDuration = AsInt(
                            GetColumnValue(columns, IDASXlsColumnType.PublisherStoreForwardSecs)),
                        StoreForwardPath = GetColumnValue(columns, IDASXlsColumnType.PublisherStoreForwardPath),
                        SuiteLinkTimeSyncInterval =
                            AsInt(GetColumnValue(columns, IDASXlsColumnType.SuiteLinkTimeSyncSecs)),
                        SyncTime = AsBool(GetColumnValue(columns, IDASXlsColumnType.SuiteLinkTimeSyncEnabled)),
                        AutonomousStartupTimeout = 0,
                        ConnectionTimeout = 0,
                        DisableForwarding = false,
                        DisconnectWait = false,
                        IsMarkedForAutonomousStartup = false,
                        SysPerformanceTagsMode = false
                    };

                    // With no connection details the driver points at itself, using the computer
                    // name as its server name.
                    if (!useExternal)
                    {
                        driverInfo.ServerName = driverInfo.Name;
                    }

                    // AsInt gives 0 for blank or unparsable text, so a missing cell and a literal
                    // 0 both fall back to the process option values here and in the three checks
                    // that follow.
                    if (driverInfo.BufferMemory == 0)
                    {
                        driverInfo.BufferMemory = processOptions.HistorianParameters.BufferMemory;
                    }

                    if (string.IsNullOrEmpty(driverInfo.StoreForwardPath))
                    {
                        driverInfo.StoreForwardPath = processOptions.HistorianParameters.StoreForwardPath;
                    }

                    if (driverInfo.StoreForwardDuration == 0)
                    {
                        driverInfo.StoreForwardDuration = processOptions.HistorianParameters.StoreForwardDuration;
                    }

                    // The threshold read from the PublisherStoreForwardThresholdMB column is what
                    // lands in MinMBThreshold, and the StoreForwardThreshold option fills it when
                    // that gives 0.
                    if (driverInfo.MinMBThreshold == 0)
                    {
                        driverInfo.MinMBThreshold = processOptions.HistorianParameters.StoreForwardThreshold;
                    }

                    // Added only when new, so the lookup above finds it for later rows with the
                    // same computer name in any casing.
                    configurationInfo.IODrivers.Add(driverInfo);
                }

                // IOServer if not exists
                var serverInfo =
                    driverInfo.IOServers.Where(
                            s => s.ComputerName.Equals(computerName, StringComparison.OrdinalIgnoreCase)
                                 && s.ApplicationName.Equals(applicationName, StringComparison.OrdinalIgnoreCase))
                       .FirstOrDefault();

                // Servers are kept under their driver and matched on both computer and application
                // name, ignoring case, so one computer can carry several applications.
                if (serverInfo == null)
                {
                    // The computer name is read again with the same NodeName fallback as above,
                    // but without upper-casing, so it keeps the sheet's spelling.
                    serverInfo = new IOServerInfo
                    {
                        ApplicationName = GetColumnValue(columns, IDASXlsColumnType.ApplicationName),
                        ComputerName = GetColumnValue(columns, IDASXlsColumnType.ComputerName, processOptions.NodeName),
                        ProtocolType = Constants.PROTOCOLSUITELINK
                    };
                    driverInfo.IOServers.Add(serverInfo);
                }

                // IOTopic if not exists
                var topicInfo =
                    serverInfo.Topics.Where(q => q.Name.Equals(topicName, StringComparison.OrdinalIgnoreCase))
                       .FirstOrDefault();

                // Topics are matched by name within one server only; the same topic name under
                // another application becomes a separate topic.
                if (topicInfo == null)
                {
                    // srcId counts across the whole file, not per server. For example, topics
                    // first seen in the order A, B, then A again get SourceId 1 and 2, and the
                    // third row reuses topic A with SourceId 1. Idle, late data, processing and
                    // timeout settings come from the topic's first row.
                    topicInfo = new IOTopicInfo
                    {
                        Name = GetColumnValue(columns, IDASXlsColumnType.TopicName),
                        SourceId = srcId++,
                        IdleDuration = AsInt(GetColumnValue(columns, IDASXlsColumnType.PublisherIdleSecs)),
                        LateData = AsBool(GetColumnValue(columns, IDASXlsColumnType.LateData)),
                        ProcessingInterval = AsInt(GetColumnValue(columns, IDASXlsColumnType.PublisherProcessingSecs)),
                        Timeout = AsInt(GetColumnValue(columns, IDASXlsColumnType.TimeOutMSecs))
                    };
                    // Every later row with this topic name adds its tag to this object.
                    serverInfo.Topics.Add(topicInfo);
                }

                // Add the tag configuration
                var tagConfig = new TagConfigurationInfo
                {
                    Name = GetColumnValue(columns, IDASXlsColumnType.TagName),
                    AcquisitionRate = 0,
                    AcquisitionType = 1, //Referenced
                    Description = GetColumnValue(columns, IDASXlsColumnType.Description),
                    ItemName = GetColumnValue(columns, IDASXlsColumnType.ItemName),
                    ServerTimestamp = AsBool(GetColumnValue(columns, IDASXlsColumnType.ServerTimeStamp))
                        ? (short) SwitchType.On
                        : (short) SwitchType.Off,
                    ApplyScaling = false
                };
                // Must run before the checks below, because TagType, RawType and the integer
                // settings are only set inside ParseTagType.
                ParseTagType(tagConfig, columns);

                // if tag is analog
                if (tagConfig.TagType == (short) enumTagType.Analog)
                {
                    // Deadbands and limits are read only for analog tags; other types keep
                    // whatever defaults TagConfigurationInfo has until UpdateDeadbandType runs.
                    tagConfig.ValueDeadband =
                        AsFloat(GetColumnValue(columns, IDASXlsColumnType.ValueDeadband));
                    tagConfig.TimeDeadband =
                        AsFloat(GetColumnValue(columns, IDASXlsColumnType.TimeDeadbandMSecs));
                    tagConfig.RateDeadband = AsFloat(GetColumnValue(columns, IDASXlsColumnType.RateDeadband));
                    // Blank limits become 0 through AsDouble; validation has already required both
                    // for numeric tag types.
                    tagConfig.MinEU = AsDouble(GetColumnValue(columns, IDASXlsColumnType.MinEU));
                    tagConfig.MaxEU = AsDouble(GetColumnValue(columns, IDASXlsColumnType.MaxEU));
                    // A blank engineering unit is stored as the text "None".
                    tagConfig.EngineeringUnit = GetColumnValue(columns, IDASXlsColumnType.EngineeringUnit, "None");
                    // A blank interpolation cell is replaced by the SystemDefault enum name before
                    // conversion, so the converter always gets some text.
                    tagConfig.Interpolation = IDASConfigurationReader.GetInterpolationType(
                        GetColumnValue(
                            columns, IDASXlsColumnType.Interpolation, InterpolationType.SystemDefault.ToString()));
                    tagConfig.RolloverValue = AsInt(GetColumnValue(columns, IDASXlsColumnType.RolloverValue));

                    // A missing raw limit copies the engineering limit, and a given one is used as
                    // is. For example, MinEU 0, MaxEU 100, MinRaw blank and MaxRaw 4095 give
                    // MinRaw 0 and MaxRaw 4095. When both the raw and the EU cell are blank,
                    // MinRaw is left untouched.
                    if (string.IsNullOrEmpty(GetColumnValue(columns, IDASXlsColumnType.MinRaw))
                        && !string.IsNullOrEmpty(GetColumnValue(columns, IDASXlsColumnType.MinEU)))
                    {
                        tagConfig.MinRaw = AsDouble(GetColumnValue(columns, IDASXlsColumnType.MinEU));
                    }
                    else if (!string.IsNullOrEmpty(GetColumnValue(columns, IDASXlsColumnType.MinRaw)))
                    {
                        tagConfig.MinRaw = AsDouble(GetColumnValue(columns, IDASXlsColumnType.MinRaw));
                    }

                    // Same rule for the upper limit: MaxRaw copies MaxEU only when MaxRaw is blank
                    // and MaxEU is not.
                    if (string.IsNullOrEmpty(GetColumnValue(columns, IDASXlsColumnType.MaxRaw))
                        && !string.IsNullOrEmpty(GetColumnValue(columns, IDASXlsColumnType.MaxEU)))
                    {
                        tagConfig.MaxRaw = AsDouble(GetColumnValue(columns, IDASXlsColumnType.MaxEU));
                    }
                    else if (!string.IsNullOrEmpty(GetColumnValue(columns, IDASXlsColumnType.MaxRaw)))
                    {
                        tagConfig.MaxRaw = AsDouble(GetColumnValue(columns, IDASXlsColumnType.MaxRaw));
                    }

                    // Called only once the EU and raw limits above are final.
                    tagConfig.InitializeScaling();
                }
                // else if the tag is discrete
                else if (tagConfig.TagType == (short) enumTagType.Discrete)
                {
                    // Only "boolean" produces a discrete tag in ParseTagType, so this is the path
                    // that fills the on and off messages.
                    UpdateDiscreteTag(tagConfig, columns);
                }

                // add storage type
                var storeType = GetStorageType(GetColumnValue(columns, IDASXlsColumnType.StorageType));
                // GetStorageType turns blank or unknown text into Delta, so every tag gets some
                // storage type.
                tagConfig.StorageType = (short) storeType;

                // check the storage rate and ensure its valid
                if (storeType == StorageType.Cyclic
                    && AsInt(GetColumnValue(columns, IDASXlsColumnType.StorageRateSecs)) == 0)
                {
                    // if the storage is cyclic and the rate is 0, set it to 10 (cyclic requires rate != 0))
                    tagConfig.StorageRate = 10L;
                }
                else
                {
                    // A rate of 0 can still be raised to 10 by UpdateDeadbandType for tags that
                    // are neither discrete nor enumerated.
                    tagConfig.StorageRate = AsInt(GetColumnValue(columns, IDASXlsColumnType.StorageRateSecs));
                }

                // Runs last because it reads both StorageType and StorageRate, which are only
                // settled on the lines above.
                UpdateDeadbandType(tagConfig, columns);

                // The tag joins the topic found or created for this row, which is how the output
                // groups tags.
                topicInfo.Tag.Add(tagConfig);
            }

            // Both parts come from the process options; the public Transform only replaces them
            // when its arguments are not empty.
            var configurationFilePath = Path.Combine(processOptions.OutputFolder, processOptions.OutputFileName);

            var serializer = new XmlSerializer(typeof(IDASConfigurationInfo));
            // StreamWriter creates the file or overwrites an existing one, and the using block
            // closes it even if serialization throws.
            using (var idasConfigStream = new StreamWriter(configurationFilePath))
            {
                serializer.Serialize(idasConfigStream, configurationInfo);
            }

            // Reached only when every step succeeded, since all failures leave as exceptions.
            return true;
        }

        /// <summary>
        /// Converts deadband type text to the numeric enum value through Extensions.TryParseEnum.
        /// Text that does not parse raises an ArgumentException whose message is built from the
        /// InvalidDeadbandType resource with the offending text filled in.
        /// </summary>
        internal static short GetDeadbandType(string value)
        {
            if (!Extensions.TryParseEnum<DeadbandType>(value, out var deadbandType))
            {
                throw new ArgumentException(
                    string.Format(CultureInfo.CurrentCulture, Resources.InvalidDeadbandType, value));
            }

            return (short) deadbandType;
        }

        /// <summary>
        /// Returns true when the tag was seen before and otherwise records it and returns false, so
        /// the first occurrence is never reported. Keys are upper-cased, so "Tank1" and "TANK1"
        /// count as duplicates; the stored value keeps the first spelling.
        /// </summary>
        private static bool CheckDuplicateTagName(Dictionary<string, string> tags, string tag)
        {
            var tagKey = tag.ToUpperInvariant();
            if (tags.ContainsKey(tagKey))
            {
                return true;
            }

            tags[tagKey] = tag;
            return false;
        }

        /// <summary>
        /// Returns defaultValue when the column type is absent from the row or its text is null or
        /// empty. Whitespace-only text is returned unchanged. Passing null as the default lets a
        /// caller tell a blank cell apart from real text.
        /// </summary>
        private static string GetColumnValue(
            IReadOnlyDictionary<IDASXlsColumnType, string> v,
            IDASXlsColumnType colType,
            string defaultValue = "")
        {
            return !v.TryGetValue(colType, out var value) || string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        /// <summary>
        /// Enum.TryParse here ignores case, so "cyclic" and "Cyclic" both work, and anything it
        /// can't parse, blank included, becomes Delta. It would also accept numeric text, but
        /// ValidateTagStorageType only lets the four names or blank through.
        /// </summary>
        private static StorageType GetStorageType(string value)
        {
            if (!Enum.TryParse(value, true, out StorageType type))
            {
                type = StorageType.Delta;
            }

            return type;
        }

        /// <summary>
        /// Sets the tag type, raw type, integer size, sign and storage size from the TagType text,
        /// compared without regard to case. The four integer names give analog integer tags: int2
        /// and uint2 are 16 bits, int4 and uint4 are 32 bits, and the u prefix sets SignedInteger
        /// to 0. "double" and "float" both give an analog float tag with no integer size, "boolean"
        /// gives a discrete tag, and "string" gives an enumerated wide-string tag with storage size
        /// 512.
        /// </summary>
        private static void ParseTagType(TagConfigurationInfo tag, IReadOnlyDictionary<IDASXlsColumnType, string> v)
        {
            // A sheet without a tag type column, which validation allows, matches no type below.
            var tagTypeString = GetColumnValue(v, IDASXlsColumnType.TagType);
            if ("int2".Equals(tagTypeString, StringComparison.OrdinalIgnoreCase))
            {
                tag.TagType = (short) enumTagType.Analog;
                tag.RawType = (int) enumRawType.Integer;
                tag.IntegerSize = 16;
                tag.SignedInteger = 1;
                tag.StorageSize = 0;
            }
            else if ("uint2".Equals(tagTypeString, StringComparison.OrdinalIgnoreCase))
            {
                tag.TagType = (short) enumTagType.Analog;
                tag.RawType = (int) enumRawType.Integer;
                tag.IntegerSize = 16;
                tag.SignedInteger = 0;
                tag.StorageSize = 0;
            }
            else if ("int4".Equals(tagTypeString, StringComparison.OrdinalIgnoreCase))
            {
                tag.TagType = (short) enumTagType.Analog;
                tag.RawType = (int) enumRawType.Integer;
                tag.IntegerSize = 32;
                tag.SignedInteger = 1;
                tag.StorageSize = 0;
            }
            else if ("uint4".Equals(tagTypeString, StringComparison.OrdinalIgnoreCase))
            {
                tag.TagType = (short) enumTagType.Analog;
                tag.RawType = (int) enumRawType.Integer;
                tag.IntegerSize = 32;
                tag.SignedInteger = 0;
                tag.StorageSize = 0;
            }
            else if ("double".Equals(tagTypeString, StringComparison.OrdinalIgnoreCase))
            {
                tag.TagType = (short) enumTagType.Analog;
                tag.RawType = (int) enumRawType.Float;
                tag.StorageSize = 0;
            }
            else if ("float".Equals(tagTypeString, StringComparison.OrdinalIgnoreCase))
            {
                tag.TagType = (short) enumTagType.Analog;
                tag.RawType = (int) enumRawType.Float;
                tag.StorageSize = 0;
            }
            else if ("boolean".Equals(tagTypeString, StringComparison.OrdinalIgnoreCase))
            {
                tag.TagType = (short) enumTagType.Discrete;
                tag.RawType = 0;
                tag.StorageSize = 0;
            }
            else if ("string".Equals(tagTypeString, StringComparison.OrdinalIgnoreCase))
            {
                tag.TagType = (short) enumTagType.Enumerated;
                tag.RawType = 0;
                tag.StorageSize = 512;
                tag.WideString = true;
            }
            else
            {
                // Only StorageSize is touched here, so TagType keeps its default and the analog
                // and discrete branches in Transform are both skipped.
                tag.StorageSize = 0;
            }
        }

        /// <summary>
        /// Fills the on and off messages for boolean tags, defaulting them to "On" and "Off" when
        /// their cells are blank, and clears both for any other tag type.
        /// </summary>
        private static void UpdateDiscreteTag(TagConfigurationInfo tag, IReadOnlyDictionary<IDASXlsColumnType, string> v)
        {
            var tagType = GetColumnValue(v, IDASXlsColumnType.TagType);
            // Upper-casing first makes "boolean", "Boolean" and "BOOLEAN" all take the else
            // branch.
            if (!tagType.ToUpperInvariant().Equals("BOOLEAN"))
            {
                tag.MessageOn = null;
                tag.MessageOff = null;
            }
            else
            {
                // A null default, rather than the usual empty string, lets a blank cell be told
                // apart so it can be replaced with "On" or "Off" below.
                var messageOn = GetColumnValue(v, IDASXlsColumnType.MessageOn, null);
                var messageOff = GetColumnValue(v, IDASXlsColumnType.MessageOff, null);
                tag.MessageOn = messageOn == null ? "On" : messageOn;
                tag.MessageOff = messageOff == null ? "Off" : messageOff;
            }
        }

        /// <summary>
        /// Settles the deadband kind and values once storage type and rate are known. Tags that are
        /// neither discrete nor enumerated get a minimum storage rate of 10 and a deadband kind
        /// from the sheet; then the numeric deadbands are zeroed unless storage is Delta with a
        /// deadband kind other than None. For example, an analog tag with Cyclic storage and
        /// DeadbandType "value" keeps Deadband set to Value but ends with ValueDeadband,
        /// TimeDeadband and RateDeadband all 0.
        /// </summary>
        private static void UpdateDeadbandType(TagConfigurationInfo tag, IReadOnlyDictionary<IDASXlsColumnType, string> v)
        {
            var deadbandType = GetColumnValue(v, IDASXlsColumnType.DeadbandType);
            // if the tag is analog, check the deadband type and handle it 
            if (tag.TagType != (short) enumTagType.Discrete && tag.TagType != (short) enumTagType.Enumerated)
            {
                // if the storage rate is set to 0, set it to 10 since there might be a very small data churn
                if (tag.StorageRate == 0L)
                {
                    // For Cyclic tags Transform has already raised a 0 rate to 10, so this mostly
                    // affects Delta and other storage types that arrived with rate 0.
                    tag.StorageRate = 10L;
                }

                // A blank or unmatched deadband type leaves Deadband at whatever value it held.
                if ("value".Equals(deadbandType, StringComparison.CurrentCultureIgnoreCase))
                {
                    tag.Deadband = (short) DeadbandType.Value;
                }

                // A rate deadband is only taken with Delta storage; with any other storage type
                // the "rate" text leaves Deadband unchanged.
                if ("rate".Equals(deadbandType, StringComparison.CurrentCultureIgnoreCase)
                    && tag.StorageType == (short) StorageType.Delta)
                {
                    tag.Deadband = (short) DeadbandType.Rate;
                }
            }

            // if there's no deadbands defined, set their numeric values to 0
            if (tag.StorageType != (short) StorageType.Delta
                || DeadbandType.None.ToString().Equals(deadbandType, StringComparison.CurrentCultureIgnoreCase))
            {
                // All three numeric deadbands are cleared here, including the time deadband,
                // whatever the tag type.
                tag.ValueDeadband = 0;
                tag.TimeDeadband = 0;
                tag.RateDeadband = 0;
            }
            else
            {
                // if storage type is delta and the tag is discrete or enum, set deadband values to 0
                // value and rate deadband are not supported by discrete and enumerated tags
                if (tag.StorageType == (short) StorageType.Delta
                    && (tag.TagType == (short) enumTagType.Discrete || tag.TagType == (short) enumTagType.Enumerated))
                {
                    // Here the time deadband read from the sheet is kept while value and rate are
                    // cleared.
                    tag.ValueDeadband = 0;
                    tag.RateDeadband = 0;
                }
            }
        }

        /// <summary>
        /// Blank passes because GetStorageType turns it into Delta later; otherwise only the four
        /// storage names are accepted, in any case.
        /// </summary>
        private static bool ValidateTagStorageType(string storageType)
        {
            if (string.IsNullOrEmpty(storageType))
            {
                return true;
            }

            return "notstored".Equals(storageType, StringComparison.OrdinalIgnoreCase)
                   || "delta".Equals(storageType, StringComparison.OrdinalIgnoreCase)
                   || "cyclic".Equals(storageType, StringComparison.OrdinalIgnoreCase)
                   || "forced".Equals(storageType, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Unlike the other checks, blank text fails, so every row must name one of the eight types
        /// that ParseTagType handles.
        /// </summary>
        private static bool ValidateTagDataType(string tagDataType)
        {
            if (string.IsNullOrEmpty(tagDataType))
            {
                return false;
            }

            return "boolean".Equals(tagDataType, StringComparison.OrdinalIgnoreCase)
                   || "int2".Equals(tagDataType, StringComparison.OrdinalIgnoreCase)
                   || "uint2".Equals(tagDataType, StringComparison.OrdinalIgnoreCase)
                   || "int4".Equals(tagDataType, StringComparison.OrdinalIgnoreCase)
                   || "uint4".Equals(tagDataType, StringComparison.OrdinalIgnoreCase)
                   || "double".Equals(tagDataType, StringComparison.OrdinalIgnoreCase)
                   || "float".Equals(tagDataType, StringComparison.OrdinalIgnoreCase)
                   || "string".Equals(tagDataType, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Blank passes because Transform substitutes SystemDefault; otherwise only linear,
        /// stairstep and systemdefault are accepted, in any case.
        /// </summary>
        private static bool ValidateTagInterpolation(string tagInterpolationType)
        {
            if (string.IsNullOrEmpty(tagInterpolationType))
            {
                return true;
            }

            return "linear".Equals(tagInterpolationType, StringComparison.OrdinalIgnoreCase)
                   || "stairstep".Equals(tagInterpolationType, StringComparison.OrdinalIgnoreCase)
                   || "systemdefault".Equals(tagInterpolationType, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Blank passes and leaves the deadband kind unset in UpdateDeadbandType; otherwise only
        /// value, rate and none are accepted, in any case.
        /// </summary>
        private static bool ValidateTagDeadbandType(string tagDeadbandType)
        {
            if (string.IsNullOrEmpty(tagDeadbandType))
            {
                return true;
            }

            return "value".Equals(tagDeadbandType, StringComparison.OrdinalIgnoreCase)
                   || "rate".Equals(tagDeadbandType, StringComparison.OrdinalIgnoreCase)
                   || "none".Equals(tagDeadbandType, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Rejects null or empty names, then applies the pattern below.
        /// </summary>
        private static bool ValidateTagNameString(string tagNameStringType)
        {
            // verify that a string is not empty and holds at least one character other than spaces and *+[]
            if (string.IsNullOrEmpty(tagNameStringType))
            {
                return false;
            }

            // The pattern is not anchored, so any single allowed character is enough. For example,
            // "Tank[1]" passes because "Tank" matches, while "[*]" and "  " fail.
            var regex = new Regex(@"[^*+\s\[\]]+");
            var match = regex.IsMatch(tagNameStringType);
            return match;
        }

        /// <summary>
        /// Blank passes because the store-forward path is optional and Transform then falls back to
        /// the StoreForwardPath option.
        /// </summary>
        private static bool ValidatePathString(string pathTypeString)
        {
            // verify that a string is not empty
            if (string.IsNullOrEmpty(pathTypeString))
            {
                return true;
            }

            // match UNC or simple relative path
            var regex
                = new Regex(@"^(?:[A-Za-z]\:|\\\.\.|\.\.|\\)(\\|\\[a-zA-Z_\-\s0-9\.]+)+(\.\w+)?$");

            // The text must start with a drive such as "C:", a backslash, "..", or a backslash
            // followed by "..", then hold one or more backslash segments of letters, digits,
            // spaces, dots, hyphens or underscores. For example, "C:\Data\SF" and "\\server\share"
            // pass, while "C:" alone, "D:/data" and "data\sf" fail.
            var match = regex.IsMatch(pathTypeString);
            return match;
        }

        /// <summary>
        /// Blank passes because Transform then uses the NodeName option for the computer name.
        /// </summary>
        private static bool ValidateComputerNameString(string computerNameString)
        {
            // verify that a string is not empty
            if (string.IsNullOrEmpty(computerNameString))
            {
                // optional so move on
                return true;
            }

            // match computer name
            var regex =
                new Regex(@"^(?=.{1,255})[0-9A-Za-z](?:(?:[0-9A-Za-z]|-){0,61}[0-9A-Za-z])?(?:\.[0-9A-Za-z](?:(?:[0-9A-Za-z]|-){0,61}[0-9A-Za-z])?)*\.?$");

            // Each dot-separated label must start and end with a letter or digit, may hold hyphens
            // inside, and is at most 63 characters; a trailing dot is allowed. For example,
            // "NODE-01" and "node1.plant.local" pass, while "NODE_01" and "-NODE" fail.
            var match = regex.IsMatch(computerNameString);
            return match;
        }

        /// <summary>
        /// With the default nonEmpty true, blank text fails and other text must parse as a double
        /// under the current culture, the same parse AsDouble uses.
        /// </summary>
        private static bool ValidateDouble(string value, bool nonEmpty = true)
        {
            if (string.IsNullOrEmpty(value))
            {
                return !nonEmpty;
            }

            return double.TryParse(value, out _) || !nonEmpty;
        }

        /// <summary>
        /// With nonEmpty true, blank text fails and other text must parse as a float under the
        /// current culture, as AsFloat does.
        /// </summary>
        private static bool ValidateFloat(string value, bool nonEmpty = true)
        {
            if (string.IsNullOrEmpty(value))
            {
                return !nonEmpty;
            }

            return float.TryParse(value, out _) || !nonEmpty;
        }

        /// <summary>
        /// With nonEmpty true, blank text fails and other text must parse as a long under the
        /// current culture.
        /// </summary>
        private static bool ValidateLong(string value, bool nonEmpty = true)
        {
            if (string.IsNullOrEmpty(value))
            {
                return !nonEmpty;
            }

            return long.TryParse(value, out _) || !nonEmpty;
        }

        /// <summary>
        /// With nonEmpty true, blank text fails and other text must parse as an int under the
        /// current culture, as AsInt does.
        /// </summary>
        private static bool ValidateInt(string value, bool nonEmpty = true)
        {
            if (string.IsNullOrEmpty(value))
            {
                return !nonEmpty;
            }

            return int.TryParse(value, out _) || !nonEmpty;
        }

        /// <summary>
        /// With nonEmpty true, text must hold at least one character; whitespace-only text counts
        /// as present.
        /// </summary>
        private static bool ValidateString(string value, bool nonEmpty = true)
        {
            return !string.IsNullOrEmpty(value) || !nonEmpty;
        }

        /// <summary>
        /// Accepts true, false, 1 or 0, as AsBool reads them.
        /// </summary>
        private static bool ValidateBoolean(string value, bool nonEmpty = true)
        {
            if (string.IsNullOrEmpty(value))
            {
                return !nonEmpty;
            }

            // Boolean cells are stored by ExtractCells as "True" or "False", which pass here
            // because those two words are compared without regard to case; "1" and "0" must match
            // exactly.
            return "true".Equals(value, StringComparison.OrdinalIgnoreCase)
                   || "false".Equals(value, StringComparison.OrdinalIgnoreCase)
                   || "1".Equals(value)
                   || "0".Equals(value);
        }

        /// <summary>
        /// Checks every stored data row in sheet order and throws TagImportProcessorException at
        /// the first rule broken, so a sheet is either fully valid or rejected. The tag type is
        /// found first because it decides whether EU and raw limits are checked. After all columns
        /// are checked, numeric rows must also have distinct EU limits and, when both are given,
        /// distinct raw limits.
        /// </summary>
        private static void ValidateSpreadsheet(
            IReadOnlyDictionary<int, IDASXlsColumnType> orderOfColumns,
            IReadOnlyDictionary<int, Dictionary<int, string>> spreadsheet,
            int firstRow,
            int lastRow)
        {
            // Shared across all rows so duplicate tag names are caught anywhere in the sheet, not
            // just within one row.
            var tags = new Dictionary<string, string>();
            // Both loops look up orderOfColumns by index 0 to colCount-1, so the header cells must
            // sit in consecutive columns starting at column 0; data cells beyond the header's
            // width are never checked.
            var colCount = orderOfColumns.Count;

            // i is 0 based row number, first row is a header
            for (var i = firstRow + 1; i <= lastRow; i++)
            {
                // Rows skipped by ReadSpreadsheet as null or all-blank are not validated, just as
                // Transform skips them.
                if (!spreadsheet.TryGetValue(i, out var row))
                {
                    continue;
                }

                // Stays null when the sheet has no TagType column or the cell is empty, and null
                // counts as numeric below.
                string tagType = null;

                // at first we need to find the tag datatype as it affects validation for other colums 
                for (var j = 0; j < colCount; j++)
                {
                    if (orderOfColumns[j] != IDASXlsColumnType.TagType)
                    {
                        continue;
                    }

                    row.TryGetValue(j, out tagType);
                    break;
                }

                // if we need to check the rest of data (tagtype is numeric)
                var isDataTypeNumeric = !"boolean".Equals(tagType, StringComparison.OrdinalIgnoreCase)
                                        && !"string".Equals(tagType, StringComparison.OrdinalIgnoreCase);

                // The EU limits start at 0 so a sheet without those columns still reaches the
                // comparison below. The raw limits are nullable because raw values are optional,
                // and the raw comparison only runs when both are present.
                double minEU = 0;
                double maxEU = 0;
                double? minRaw = null;
                double? maxRaw = null;

                for (var j = 0; j < colCount; j++)
                {
                    // value is null when the cell was not stored. Row and column numbers in the
                    // message are shown one-based, so zero-based row 4, column 2 reads "Row 5,
                    // Column 3".
                    row.TryGetValue(j, out var value);
                    var message = string.Format(
                        CultureInfo.InvariantCulture,
                        "Row {0}, Column {1} of Type {2} and value {3} is invalid",
                        i + 1,
                        j + 1,
                        orderOfColumns[j],
                        value);

                    switch (orderOfColumns[j])
                    {
                        case IDASXlsColumnType.TagName: // non empty and unique
                            // Uniqueness is checked only after the name passes the pattern, and
                            // comparison ignores case through CheckDuplicateTagName.
                            if (!ValidateTagNameString(value))
                            {
                                throw new TagImportProcessorException(message);
                            }

                            // if tag is duplicated throw an exception
                            if (CheckDuplicateTagName(tags, value))
                            {
                                throw new TagImportProcessorException(
                                    "Duplicate tag " + value + " found at Row " + (i + 1));
                            }

                            break;

                        case IDASXlsColumnType.TagType: // validate it is one of the possible tag types
                            if (!ValidateTagDataType(value))
                            {
                                throw new TagImportProcessorException(message);
                            }

                            break;

                        case IDASXlsColumnType.MinEU: // validate as double
                            // For every type except boolean and string, nonEmpty true makes MinEU
                            // mandatory; the parsed value is kept for the MinEU versus MaxEU check
                            // after the loop.
                            if (isDataTypeNumeric)
                            {
                                if (!ValidateDouble(value))
                                {
                                    throw new TagImportProcessorException(message);
                                }

                                minEU = AsDouble(value);
                            }

                            break;

                        case IDASXlsColumnType.MaxEU: // validate as double
                            if (isDataTypeNumeric)
                            {
                                if (!ValidateDouble(value))
                                {
                                    throw new TagImportProcessorException(message);
                                }

                                maxEU = AsDouble(value);
                            }

                            break;

                        case IDASXlsColumnType.ComputerName: // non empty
                            // Despite the inline note, a blank computer name passes here, because
                            // Transform falls back to NodeName.
                            if (!ValidateComputerNameString(value))
                            {
                                throw new TagImportProcessorException(message);
                            }

                            break;

                        case IDASXlsColumnType.ApplicationName: // non empty
                        case IDASXlsColumnType.TopicName: // non empty
                        case IDASXlsColumnType.ItemName: // non empty
                            // Blank or null text fails here; whitespace-only text passes, since
                            // only emptiness is tested.
                            if (string.IsNullOrEmpty(value))
                            {
                                throw new TagImportProcessorException(message);
                            }

                            break;

                        case IDASXlsColumnType.StorageRateSecs:
                            if (!ValidateLong(value, false))
                            {
                                throw new TagImportProcessorException(message);
                            }

                            break;

                        case IDASXlsColumnType.StorageType:
                            // A blank storage type passes and later becomes Delta.
                            if (!ValidateTagStorageType(value))
                            {
                                throw new TagImportProcessorException(message);
                            }

                            break;

                        case IDASXlsColumnType.Interpolation:
                            if (!ValidateTagInterpolation(value))
                            {
                                throw new TagImportProcessorException(message);
                            }

                            break;

                        case IDASXlsColumnType.DeadbandType:
                            if (!ValidateTagDeadbandType(value))
                            {
                                throw new TagImportProcessorException(message);
                            }

                            break;

                        case IDASXlsColumnType.ValueDeadband:
                            if (!ValidateFloat(value, false))
                            {
                                throw new TagImportProcessorException(message);
                            }

                            break;

                        case IDASXlsColumnType.RateDeadband:
                            if (!ValidateFloat(value, false))
                            {
                                throw new TagImportProcessorException(message);
                            }

                            break;

                        case IDASXlsColumnType.RolloverValue:
                        case IDASXlsColumnType.TimeDeadbandMSecs:
                        case IDASXlsColumnType.TimeOutMSecs:
                        case IDASXlsColumnType.PublisherBufferMemory:
                        case IDASXlsColumnType.PublisherStoreForwardThresholdMB:
                        case IDASXlsColumnType.PublisherStoreForwardSecs:
                        case IDASXlsColumnType.PublisherProcessingSecs:
                        case IDASXlsColumnType.PublisherIdleSecs:
                        case IDASXlsColumnType.SuiteLinkTimeSyncSecs:
                            if (!ValidateInt(value, false))
                            {
                                throw new TagImportProcessorException(message);
                            }

                            break;

                        case IDASXlsColumnType.PublisherStoreForwardPath:
                            // A blank path passes; Transform then uses the StoreForwardPath
                            // option.
                            if (!ValidatePathString(value))
                            {
                                throw new TagImportProcessorException(message);
                            }

                            break;

                        case IDASXlsColumnType.MinRaw:
                            // Raw limits are optional: a blank or whitespace cell is skipped and
                            // the pair check after the loop is not run.
                            if (isDataTypeNumeric && !string.IsNullOrWhiteSpace(value))
                            {
                                if (!ValidateDouble(value))
                                {
                                    throw new TagImportProcessorException(message);
                                }

                                minRaw = AsDouble(value);
                            }

                            break;

                        case IDASXlsColumnType.MaxRaw:
                            if (isDataTypeNumeric && !string.IsNullOrWhiteSpace(value))
                            {
                                if (!ValidateDouble(value))
                                {
                                    throw new TagImportProcessorException(message);
                                }

                                maxRaw = AsDouble(value);
                            }

                            break;

                        case IDASXlsColumnType.Description:
                        case IDASXlsColumnType.EngineeringUnit:
                        case IDASXlsColumnType.MessageOff:
                        case IDASXlsColumnType.MessageOn:
                            if (!ValidateString(value, false))
                            {
                                throw new TagImportProcessorException(message);
                            }

                            break;

                        case IDASXlsColumnType.ServerTimeStamp:
                        case IDASXlsColumnType.LateData:
                        case IDASXlsColumnType.PublisherLatePackets:
                        case IDASXlsColumnType.SuiteLinkTimeSyncEnabled:
                            // These four flags accept blank or one of true, false, 1 and 0,
                            // matching what AsBool later reads.
                            if (!ValidateBoolean(value, false))
                            {
                                throw new TagImportProcessorException(message);
                            }

                            break;
                    }
                }

                // Boolean and string tags skip both checks, since their EU and raw columns were
                // never parsed.
                if (isDataTypeNumeric)
                {
                    // When the MinEU and MaxEU columns are absent both values stay 0 and are
                    // compared as such. For example, MinEU 0 with MaxEU 100 passes, while 50 and
                    // 50 throw.
                    if (Util.DoubleEq(minEU, maxEU))
                    {
                        throw new TagImportProcessorException(
                            string.Format(
                                CultureInfo.InvariantCulture,
                                "Row {0} has an invalid entry. MinEU = {1} can't be same as MaxEU = {2}",
                                i + 1,
                                minEU,
                                maxEU));
                    }

                    // Only checked when both raw cells held text; one raw limit on its own is
                    // allowed and Transform copies the matching EU limit.
                    if (minRaw.HasValue && maxRaw.HasValue && Util.DoubleEq(minRaw.Value, maxRaw.Value))
                    {
                        throw new TagImportProcessorException(
                            string.Format(
                                CultureInfo.InvariantCulture,
                                "Row {0} has an invalid entry. MinRaw = {1} can't be same as MaxRaw = {2}",
                                i + 1,
                                minRaw.Value,
                                maxRaw.Value));
                    }
                }
            }
        }

        /// <summary>
        /// Gives every header column a type: a known name, with or without the NS1 prefix and in
        /// any case, maps to its column type, and anything else becomes UserPrivate. Keys stay the
        /// header's zero-based column indices, which ValidateSpreadsheet and Transform use to pair
        /// cells with types. It never fails, so callers ignore the return value.
        /// </summary>
        private static bool MapColumnsOfSpreadsheet(
            Dictionary<int, string> header,
            out Dictionary<int, IDASXlsColumnType> orderOfColumns)
        {
            orderOfColumns = new Dictionary<int, IDASXlsColumnType>();
            foreach (var pair in header)
            {
                // ToUpperInvariant makes the match case-insensitive because the keys of
                // MapOfColumnNames are all upper case.
                if (MapOfColumnNames.TryGetValue(pair.Value.ToUpperInvariant(), out var type))
                {
                    orderOfColumns[pair.Key] = type;
                    continue;
                }

                // Unknown columns are still listed so the index loops in ValidateSpreadsheet find
                // an entry for every header cell.
                orderOfColumns[pair.Key] = IDASXlsColumnType.UserPrivate;
            }

            return true;
        }

        /// <summary>
        /// Reads the first worksheet into a header map and a row map of cell texts, both keyed by
        /// zero-based indices. The sheet's first row must be the header; later rows that are null
        /// or contain only blank cells are left out of the row map. Always returns true and reports
        /// problems by throwing.
        /// </summary>
        private static bool ReadSpreadsheet(
            string spreadSheetPath,
            out Dictionary<int, string> header,
            out Dictionary<int, Dictionary<int, string>> spreadsheet,
            out int firstRow,
            out int lastRow)
        {
            firstRow = 0;
            lastRow = 0;
            header = new Dictionary<int, string>();
            spreadsheet = new Dictionary<int, Dictionary<int, string>>();
            // Uses the current culture to format numeric cells, the same culture the parse helpers
            // use when reading them back.
            var formatter = new HSSFDataFormatter(CultureInfo.CurrentCulture);
            var workSheet = GetFirstSheet(spreadSheetPath);
            // FirstRowNum marks the header row, and the data loops elsewhere start one row below
            // it.
            firstRow = workSheet.FirstRowNum;
            lastRow = workSheet.LastRowNum;

            for (var i = firstRow; i <= lastRow; i++)
            {
                var row = workSheet.GetRow(i);
                // A missing header row stops the import, while a missing data row is just a gap.
                if (row == null)
                {
                    if (i == firstRow)
                    {
                        throw new TagImportProcessorException(
                            string.Format(
                                CultureInfo.InvariantCulture,
                                "Validation error at row {0}. Header row should be the first row",
                                i + 1));
                    }

                    continue;
                }

                // A row whose cells are all Blank, or that has no cells, is not stored, so it is
                // skipped like a null row.
                if (row.Cells.All(d => d.CellType == CellType.Blank))
                {
                    continue;
                }

                var spreadsheetRow = new Dictionary<int, string>();
                // Stored before extraction, so the header row also gets an entry; it stays empty
                // because header texts go to the header map, and the data loops never read it.
                spreadsheet[i] = spreadsheetRow;
                ExtractCells(header, spreadsheetRow, firstRow, row, i, formatter);
            }

            return true;
        }

        /// <summary>
        /// Copies each cell of one row into text. On the header row only string cells are allowed
        /// and go to the header map; any other type, or a missing cell between the first and last
        /// cell, throws. On data rows a missing cell is skipped, numbers are formatted as
        /// displayed, booleans become "True" or "False", errors become their error text, and
        /// formulas are handled by ExtractFormulaCell.
        /// </summary>
        private static void ExtractCells(
            IDictionary<int, string> header,
            IDictionary<int, string> spreadsheetRow,
            int firstRow,
            IRow row,
            int rowNum,
            DataFormatter formatter)
        {
            // NPOI's LastCellNum is one past the last cell index, which is why the loop stops
            // before it.
            int first = row.FirstCellNum, last = row.LastCellNum;
            for (var j = first; j < last; j++)
            {
                var headerMessage
                    = string.Format(
                        CultureInfo.InvariantCulture,
                        "Validation error at row {0}, cell {1}. Header cell can't be empty",
                        rowNum + 1,
                        j + 1);

                var cell = row.GetCell(j);
                // On a data row a missing cell is simply not stored, and Transform later treats it
                // as an empty string.
                if (cell == null)
                {
                    if (rowNum == firstRow)
                    {
                        throw new TagImportProcessorException(headerMessage);
                    }
                }
                else
                {
                    switch (cell.CellType)
                    {
                        case CellType.String:
                            // String header texts become the names that MapColumnsOfSpreadsheet
                            // matches.
                            if (rowNum == firstRow)
                            {
                                header[j] = cell.RichStringCellValue.String;
                            }
                            else
                            {
                                spreadsheetRow[j] = cell.RichStringCellValue.String;
                            }

                            break;
                        case CellType.Numeric:
                            if (rowNum == firstRow)
                            {
                                throw new TagImportProcessorException(headerMessage);
                            }

                            // FormatCellValue returns the text as displayed, so a cell shown as
                            // "10.50" arrives as that text and is parsed again by the numeric
                            // helpers.
                            spreadsheetRow[j] = formatter.FormatCellValue(cell);
                            break;
                        case CellType.Boolean:
                            if (rowNum == firstRow)
                            {
                                throw new TagImportProcessorException(headerMessage);
                            }

                            // bool.ToString gives "True" or "False", which AsBool and
                            // ValidateBoolean both accept.
                            spreadsheetRow[j] = cell.BooleanCellValue.ToString(CultureInfo.CurrentCulture);
                            break;
                        case CellType.Error:
                            if (rowNum == firstRow)
                            {
                                throw new TagImportProcessorException(
                                    string.Format(
                                        CultureInfo.InvariantCulture,
                                        "Validation error at row {0}, cell {1}. Header cell can't be of type = Error",
                                        rowNum + 1,
                                        j + 1));
                            }

                            // The error code becomes its text, such as "#DIV/0!", which then fails
                            // any numeric check in ValidateSpreadsheet.
                            spreadsheetRow[j] = ErrorEval.GetText(cell.ErrorCellValue);
                            break;
                        case CellType.Formula:
                            // Formula cells are passed on with the header flag so a formula in the
                            // header row is rejected there.
                            ExtractFormulaCell(spreadsheetRow, firstRow, rowNum, j, cell, formatter);
                            break;
                        default:
                            // Any other cell type ends the read, with the one-based row and cell
                            // in the message.
                            throw new TagImportProcessorException(
                                string.Format(
                                    CultureInfo.InvariantCulture,
                                    "Validation error at row {0}, cell {1}. Unexpected cell type ({2}",
                                    rowNum + 1,
                                    j + 1,
                                    cell.CellType));
                    }
                }
            }
        }

        /// <summary>
        /// Reads a formula cell's cached result without evaluating the formula, so the text is
        /// whatever was stored when the workbook was last calculated. A formula in the header row
        /// throws. Numeric results use the cell's own number format when it has a style, and a
        /// result type not listed leaves the cell unstored, which later reads as empty.
        /// </summary>
        private static void ExtractFormulaCell(
            IDictionary<int, string> spreadsheetRow,
            int firstRow,
            int rowNum,
            int cellNum,
            ICell cell,
            DataFormatter formatter)
        {
            if (rowNum == firstRow)
            {
                throw new TagImportProcessorException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Validation error at row {0}, cell {1}. Header cell can't be of type = Formula",
                        rowNum + 1,
                        cellNum + 1));
            }

            switch (cell.CachedFormulaResultType)
            {
                case CellType.String:
                    var str = cell.RichStringCellValue;
                    // A null rich string is stored as an empty string rather than being left out.
                    spreadsheetRow[cellNum] = str == null ? string.Empty : str.ToString();
                    break;
                case CellType.Numeric:
                    // Without a style there is no number format to apply, so the raw double is
                    // written in the current culture.
                    var cellStyle = (HSSFCellStyle) cell.CellStyle;
                    if (cellStyle == null)
                    {
                        spreadsheetRow[cellNum] = cell.NumericCellValue.ToString(CultureInfo.CurrentCulture);
                        break;
                    }

                    // Applies the cell's number format to the cached value, so a formula showing
                    // "12.5%" arrives as that text rather than 0.125.
                    spreadsheetRow[cellNum] = formatter.FormatRawCellContents(
                        cell.NumericCellValue,
                        cellStyle.DataFormat,
                        cellStyle.GetDataFormatString());
                    break;
                case CellType.Boolean:
                    spreadsheetRow[cellNum] = cell.BooleanCellValue.ToString(CultureInfo.CurrentCulture);
                    break;
                case CellType.Error:
                    spreadsheetRow[cellNum] = ErrorEval.GetText(cell.ErrorCellValue);
                    break;
                default:
                    // Other cached result types store nothing, which Transform treats as an empty
                    // cell.
                    break;
            }
        }

        /// <summary>
        /// "1" and anything parsing as true give true; blank and anything else give false.
        /// </summary>
        private static bool AsBool(string value)
        {
            // bool.TryParse ignores case, so "TRUE" and "True" give true, while "yes" and "0" give
            // false.
            return "1".Equals(value) || (bool.TryParse(value, out var result) && result);
        }

        /// <summary>
        /// Parses under the current culture; blank, non-numeric and out-of-range text all give 0,
        /// which Transform treats as not given.
        /// </summary>
        private static int AsInt(string value)
        {
            return !int.TryParse(value, out var result) ? 0 : result;
        }

        private static float AsFloat(string value)
        {
            // Parses under the current culture and gives 0 for blank or unparsable text.
            return !float.TryParse(value, out var result) ? 0 : result;
        }

        private static double AsDouble(string value)
        {
            // Parses under the current culture, matching ValidateDouble; blank or unparsable text
            // gives 0, so a blank MinEU becomes 0.
            return !double.TryParse(value, out var result) ? 0 : result;
        }
    }
}
