/*
 * Turns application data into historian configuration files and registers the processes that use
 * them in a supervisor configuration. StartImport reads fixed-size tag records and extension
 * records from the application folder and attaches each tag to every topic whose SourceId matches
 * its Source. It then normalises storage and deadband settings, drops empty topics and servers,
 * serializes an IDAS configuration and, when asked, an alarm publisher configuration.
 * StartXmlImport and StartExcelImport transform an import file into the output configuration
 * instead, while StartInTouchHistorianImport reads the [History] section of an INI file to write
 * or delete alarmcfg.xml. Every path reads and also writes the one shared ImportProcessOptions
 * object, so call order matters: INI values must be loaded before GetAlarmConfiguration copies
 * them, and tags must be attached before WriteToConfigFile builds the driver list.
 */
namespace ElleLix.Historian.InTouchTagImport
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Xml.Xsl;

    using ElleLix.Diagnostics;
    using ElleLix.Historian.InTouchTagImport.IDASConfiguration;
    using ElleLix.Historian.InTouchTagImport.Properties;
    using ElleLix.Historian.InTouchTagImport.Tags;
    using ElleLix.Historian.InTouchTagImport.TransformXls;
    using ElleLix.Historian.InTouchTagImport.TransformXml;
    using ElleLix.Historian.InTouchTagImport.VersionMappers;

    using Hosting.Common;
    using Hosting.Common.ConfigurationHelper;
    using Hosting.Common.Model;

    /// <summary>
    /// Keeps no state of its own besides the options object; every result is either a file on disk,
    /// a supervisor or registry entry, or a value written back into that options object.
    /// </summary>
    public class TagImportProcessor
    {
        /// <summary>
        /// Upgrade code passed to ExtractProductInfo.GetProductVersion, whose returned version
        /// string IsSupportedInTouchVersion checks before alarm publishing is set up.
        /// </summary>
        public static readonly string InTouchUpgradeCode = "{7F57F728-B11A-44D8-B095-B989DA2FD4F2}";

        /// <summary>
        /// Read by every method below, and several of them write into it: NodeName, UniqueString,
        /// IOServers, AlarmQuery, TagAffix and the historian parameters, including
        /// ConnectionDetails.
        /// </summary>
        private readonly ImportProcessOptions processOptions;

        /// <summary>
        /// Stores the options that every import path reads and updates.
        /// </summary>
        public TagImportProcessor(ImportProcessOptions processedOptions)
        {
            this.processOptions = processedOptions;
        }

        /// <summary>
        /// Win32 INI reader: copies the value of key in section into value, or the given default
        /// when the key is absent, truncated to fit size characters.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string definition, StringBuilder value, int size, string filePath);

        /// <summary>
        /// Reads the two logging flags from the INI file at ImportFilePath, then either builds and
        /// writes alarmcfg.xml in AlarmPublisherOutputFolder or deletes it. Any failure, including
        /// a non-numeric flag, is logged as a warning and not rethrown, so callers never see an
        /// exception from here.
        /// </summary>
        public void StartInTouchHistorianImport()
        {
            var iniFileName = this.processOptions.ImportFilePath;

            // Stays false unless both flags parse as non-zero numbers.
            var isHistoricalLogging = false;

            try
            {
                // Read values from [History] section of InTouch HistorianIni file.
                var sb = new StringBuilder(255);
                // A missing key reads back as "0", so the flag is off and alarmcfg.xml is deleted.
                GetPrivateProfileString("History", "bStorageLoggingEnabled", "0", sb, 255, iniFileName);
                // A non-numeric value makes Convert.ToInt32 throw; the catch below turns that into
                // a warning, and the alarm file is neither written nor deleted.
                isHistoricalLogging = Convert.ToInt32(sb.ToString()) != 0;
                sb.Clear();

                // Alarms are historized only when both storage logging and alarm logging are
                // enabled. The second flag is read only if the first is set.
                if (isHistoricalLogging)
                {
                    GetPrivateProfileString("History", "bLogAlarmsEnabled", "0", sb, 255, iniFileName);
                    isHistoricalLogging = Convert.ToInt32(sb.ToString()) != 0;
                    sb.Clear();
                }

                // The file name is fixed here, while CreateAlarmPublisherConfiguration takes its
                // file name from AlarmPublisherConfigurationFileName.
                var alarmCfgFilePath = Path.Combine(this.processOptions.AlarmPublisherOutputFolder, "alarmcfg.xml");

                if (isHistoricalLogging)
                {
                    // Must run before GetAlarmConfiguration, which copies the node name, port,
                    // compression and store-forward values that this call loads into the options.
                    this.ReadInTouchHistorianIni();

                    var configurationInfo = this.GetAlarmConfiguration();
                    // TagAffix and AlarmQuery were filled by ReadInTouchHistorianIni;
                    // CreateAlarmPublisherConfiguration does not set these two fields.
                    configurationInfo.TagAffix = this.processOptions.TagAffix;
                    configurationInfo.AlarmQuery = this.processOptions.AlarmQuery;

                    // Merge Alarm configuration for Alarm Publisher as Alarm Configuration Console can edit configuration file
                    this.MergeAlarmConfiguration(alarmCfgFilePath, configurationInfo);
                    // Overwrites the whole file; from an earlier file, only the server connection
                    // string is carried over by the merge above.
                    SerializeConfiguration(configurationInfo, alarmCfgFilePath);
                }
                else
                {
                    // When either logging flag is off, any existing alarm configuration is
                    // removed, so the publisher never keeps a stale file.
                    if (File.Exists(alarmCfgFilePath))
                    {
                        File.Delete(alarmCfgFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from deletion or serialization also end up here and are only logged.
                Logger.LogWarning(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        "Error that occured when generating configurations: {0}",
                        ex.Message));
            }
        }

        /// <summary>
        /// Full tag import. InTouchApplicationPath must hold readable files named by TagsFileName
        /// and TagExtFileName, and IOServers must list the topics that tags may join. The steps run
        /// in a fixed order because each fills data the next one reads.
        /// </summary>
        public void StartImport()
        {
            try
            {
                // Runs before any tag record is parsed by ReadTags.
                VersionMapper.InitializeFieldMappings(this.processOptions);
                Logger.LogInfo(
                    $"Publishing InTouch application from {this.processOptions.InTouchApplicationPath}");

                // Read Tags
                var tagInfoList = this.ReadTags();

                // Read Tag Extensions
                this.ReadTagExtensions(tagInfoList);

                // Without AlwaysAppend the unique string is cleared, so the tag names written
                // below keep their source names unchanged.
                if (!this.processOptions.AlwaysAppend)
                {
                    // Clearing the value in the shared options also affects any later use of
                    // UniqueString by the caller.
                    this.processOptions.UniqueString = string.Empty;
                }

                // Add Tags to configuration
                this.AddTagsToConfiguration(tagInfoList);

                // Empty topics and servers were pruned in AddTagsToConfiguration. Zero servers
                // here means no tag matched any topic, which is reported with code 101.
                if (this.processOptions.IOServers.Count > 0)
                {
                    // Writes the IDAS configuration and its supervisor entry. An
                    // UnauthorizedAccessException there arrives as code DirectoryAccessDenied and
                    // is rethrown unchanged by the catch below.
                    this.WriteToConfigFile();
                }
                else
                {
                    throw new TagImportProcessorException(Resources.NoTopicsOrTagsAvailableToWrite, ErrorCodes.EmptyConfiguration);
                }

                // When alarm publishing is off, the earlier publisher registration and file are
                // removed before returning.
                if (!this.processOptions.PublishAlarms)
                {
                    // The tag configuration has already been written when this cleanup runs.
                    this.RemoveAlarmPublisherConfiguration();
                    return;
                }

                // Alarm publishing also needs an installed version that passes
                // IsSupportedInTouchVersion; otherwise only an info line is logged and the tag
                // configuration stays as written.
                if (IsSupportedInTouchVersion())
                {
                    this.CreateAlarmPublisherConfiguration();
                }
                else
                {
                    Logger.LogInfo("Installed InTouch Version is not supported for Publishing Alarms and Events");
                }
            }
            catch (Exception ex)
            {
                // Logged for every failure, including ones that already carry their own error
                // code.
                Logger.LogError(
                    $"Publishing InTouch application '{this.processOptions.InTouchApplicationPath}' has failed with error: {ex.Message}");

                // Exceptions that are already TagImportProcessorException keep their own code.
                // Everything else is wrapped with code 102.
                if (ex is TagImportProcessorException)
                {
                    // A bare throw keeps the original stack trace and error code.
                    throw;
                }

                // The original exception becomes the inner exception, and its message follows the
                // resource text on a new line.
                throw new TagImportProcessorException(
                    $"{Resources.TagImportErrorMessage}\n{ex.Message}",
                    ex,
                    ErrorCodes.ImportTagsFailed);
            }
        }

        /// <summary>
        /// An empty or missing version string gives false. A part that is not a number makes
        /// Convert.ToInt32 throw, and the exception reaches StartImport's catch.
        /// </summary>
        private static bool IsSupportedInTouchVersion()
        {
            var productVersion = ExtractProductInfo.GetProductVersion(InTouchUpgradeCode);
            if (string.IsNullOrEmpty(productVersion))
            {
                return false;
            }

            var versionSplit = productVersion.Split('.');
            var majorVersion = Convert.ToInt32(versionSplit[0]);
            var minorVersion = Convert.ToInt32(versionSplit[1]);

            // Accepts major 11 with a non-zero minor, or any major above 11. For example "11.0.3"
            // and "10.5" give false, while "11.1" and "17.0" give true. The version must have at
            // least two dot-separated parts.
            return !(majorVersion == 11 && minorVersion == 0)
                 && !(majorVersion < 11);
        }

        /// <summary>
        /// Import from a file. Only UnauthorizedAccessException is converted here; other
        /// exceptions, such as code 102 from MergeConfigurationXmlImport, pass through unchanged.
        /// </summary>
        public void StartXmlImport()
        {
            try
            {
                Logger.LogInfo($"Publishing application from {this.processOptions.ImportFilePath}");

                if (!Directory.Exists(this.processOptions.OutputFolder))
                {
                    Directory.CreateDirectory(this.processOptions.OutputFolder);
                }

                // The same path MergeConfigurationXmlImport writes its transform output to.
                var outputFilePath = Path.Combine(this.processOptions.OutputFolder, this.processOptions.OutputFileName);

                // Called without a configuration object, its only effect is to fill
                // ConnectionDetails in the options from an existing output file when the options
                // give none.
                this.MergeConfiguration(outputFilePath);

                // The supervisor entry is written only after a successful transform.
                if (this.MergeConfigurationXmlImport())
                {
                    this.WriteSupervisorConfiguration();
                }

                if (!this.processOptions.QuietMode)
                {
                    // Console output is suppressed in quiet mode; the logging above still happens.
                    Console.WriteLine(Resources.TagConfigurationSuccessMessageConsole, outputFilePath);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // This path logs before wrapping the exception; StartExcelImport wraps it without
                // logging.
                Logger.LogError(
                    $"Publishing application '{this.processOptions.ImportFilePath}' has failed with error: {ex.Message}");

                throw new TagImportProcessorException(
                    Resources.ConfigurationFileWriteException,
                    ex,
                    ErrorCodes.DirectoryAccessDenied);
            }
        }

        /// <summary>
        /// Same flow as StartXmlImport, except that IDASXlsConfigurationReader.Transform does the
        /// transform and its boolean result decides whether the supervisor entry is written.
        /// </summary>
        public void StartExcelImport()
        {
            try
            {
                Logger.LogInfo($"Publishing application from {this.processOptions.ImportFilePath}");

                if (!Directory.Exists(this.processOptions.OutputFolder))
                {
                    Directory.CreateDirectory(this.processOptions.OutputFolder);
                }

                var outputFilePath = Path.Combine(this.processOptions.OutputFolder, this.processOptions.OutputFileName);

                this.MergeConfiguration(outputFilePath);

                // A false result skips the supervisor entry, but the success message below is
                // still printed.
                if (IDASXlsConfigurationReader.Transform(this.processOptions))
                {
                    this.WriteSupervisorConfiguration();
                }

                if (!this.processOptions.QuietMode)
                {
                    Console.WriteLine(Resources.TagConfigurationSuccessMessageConsole, outputFilePath);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new TagImportProcessorException(
                    Resources.ConfigurationFileWriteException,
                    ex,
                    ErrorCodes.DirectoryAccessDenied);
            }
        }

        /// <summary>
        /// Called from StartImport once tags are attached to topics. It builds the configuration
        /// from the current IOServers, carries over connection details, overwrites the output file
        /// and registers the IDAS process.
        /// </summary>
        internal void WriteToConfigFile()
        {
            try
            {
                if (!Directory.Exists(this.processOptions.OutputFolder))
                {
                    Directory.CreateDirectory(this.processOptions.OutputFolder);
                }

                // Built before the merge so that the merge can replace its ServerConfiguration
                // with the resolved connection details.
                var configuration = this.GetIDASConfiguration();

                var outputFilePath = Path.Combine(this.processOptions.OutputFolder, this.processOptions.OutputFileName);

                // Afterwards configuration.ServerConfiguration holds the options value, or the
                // existing file's value when the options had none. If the existing file cannot be
                // read, a warning is logged and the object keeps the options value.
                this.MergeConfiguration(outputFilePath, configuration);

                SerializeConfiguration(configuration, outputFilePath);

                // The supervisor entry points the IDAS process at the file just written, so the
                // file has to exist first.
                this.WriteSupervisorConfiguration();

                if (!this.processOptions.QuietMode)
                {
                    Console.WriteLine(Resources.TagConfigurationSuccessMessageConsole, outputFilePath);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new TagImportProcessorException(
                    Resources.ConfigurationFileWriteException,
                    ex,
                    ErrorCodes.DirectoryAccessDenied);
            }
        }

        /// <summary>
        /// Writes the alarm publisher configuration, records its folder in the registry, then
        /// registers and starts the publisher. The file is written before the publisher starts, so
        /// it can read the new settings.
        /// </summary>
        internal void CreateAlarmPublisherConfiguration()
        {
            try
            {
                if (!Directory.Exists(this.processOptions.AlarmPublisherOutputFolder))
                {
                    Directory.CreateDirectory(this.processOptions.AlarmPublisherOutputFolder);
                }

                // Within StartImport the values copied here are whatever the options already hold,
                // because ReadInTouchHistorianIni is called only from StartInTouchHistorianImport;
                // TagAffix and AlarmQuery are not set on this path.
                var configurationInfo = this.GetAlarmConfiguration();

                var outputFilePath = Path.Combine(
                                                  this.processOptions.AlarmPublisherOutputFolder,
                                                  this.processOptions.AlarmPublisherConfigurationFileName);

                // Merge Alarm configuration for Alarm Publisher
                this.MergeAlarmConfiguration(outputFilePath, configurationInfo);

                SerializeConfiguration(configurationInfo, outputFilePath);

                // Stores the output folder as the Configuration value under the publisher's key.
                HistorianRegistryAccess.SetRegistry32Value(
                    @"SOFTWARE\ElleLix\Historian\Programs\aahAlarmPublisher",
                    "Configuration",
                    this.processOptions.AlarmPublisherOutputFolder);

                // Registers and launches the publisher. Failures there surface as
                // ArgumentException, which the catch below does not convert.
                this.WriteAlarmPublisherSupervisorConfiguration();
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new TagImportProcessorException(
                    Resources.ConfigurationFileWriteException,
                    ex,
                    ErrorCodes.DirectoryAccessDenied);
            }
        }

        /// <summary>
        /// Returns its argument unchanged; both configuration builders pass the connection string
        /// through it.
        /// </summary>
        private static string GetServerConfiguration(string serverConfiguration)
        {
            return serverConfiguration;
        }

        /// <summary>
        /// Creates or overwrites fileName with the XmlSerializer output for T, written as indented
        /// little-endian UTF-16 with an XML declaration.
        /// </summary>
        private static void SerializeConfiguration<T>(T configurationInfo, string fileName)
        {
            var serializer = new XmlSerializer(typeof(T));
            var writerSettings = new XmlWriterSettings
            {
                Encoding = new UnicodeEncoding(false, false), // no BOM in a .NET string
                Indent = true,
                OmitXmlDeclaration = false
            };

            using (var writer = XmlWriter.Create(fileName, writerSettings))
            {
                serializer.Serialize(writer, configurationInfo);
            }
        }

        /// <summary>
        /// Copies topic-level storage settings onto a tag, adjusts $ tags and the scaling code,
        /// then applies UpdateTagSpecificDetails. It returns the same object it was given, after
        /// changing it in place.
        /// </summary>
        private static TagConfigurationInfo UpdateTagDetails(IOTopicInfo topicInfo, TagConfigurationInfo tagConfiguration)
        {
            // A topic whose storage type is not Delta is forced to the TimeValue deadband. This
            // also changes the shared topic object for every later tag.
            if (topicInfo.StorageType != StorageType.Delta)
            {
                topicInfo.Deadband = DeadbandType.TimeValue;
            }

            // With InTouchDeadband, the tag keeps the storage and deadband values it read itself.
            // Otherwise the topic's settings replace them.
            if (topicInfo.Deadband != DeadbandType.InTouchDeadband)
            {
                // Topic values are cast to short to fit the tag's fields.
                tagConfiguration.StorageRate = topicInfo.StorageRate;
                tagConfiguration.StorageType = (short)topicInfo.StorageType;
                tagConfiguration.ValueDeadband = topicInfo.ValueDeadband;
                tagConfiguration.RateDeadband = topicInfo.RateDeadband;
                tagConfiguration.TimeDeadband = topicInfo.TimeDeadband;
                tagConfiguration.Deadband = (short)topicInfo.Deadband;
            }

            // MaxEU and MaxRaw fix for tags used by $Services.
            if (tagConfiguration.Name.StartsWith("$", StringComparison.CurrentCulture)
                && tagConfiguration.MaxEU == 0d && tagConfiguration.TagType == (int)Constants.TagType.Discrete)
            {
                // Discrete "$" tags with MaxEU 0 get 1000 for both MaxEU and MaxRaw.
                tagConfiguration.MaxEU = tagConfiguration.MaxRaw = 1000d;
            }

            // Scaling is never marked as applied in the output, whatever code is set below.
            tagConfiguration.ApplyScaling = false;
            // A source scaling code of 201 becomes 1. Every other code, including 0, becomes 0.
            if (tagConfiguration.Scaling == 201)
            {
                tagConfiguration.Scaling = 1;
            }
            else
            {
                tagConfiguration.Scaling = 0;
            }

            // Runs after the topic values are copied, so its rules see the final storage type and
            // deadband.
            tagConfiguration = UpdateTagSpecificDetails(tagConfiguration);
            return tagConfiguration;
        }

        /// <summary>
        /// Second pass that looks only at the tag's own TagType, StorageType and Deadband. For
        /// example, an analog Delta tag keeps its value and time deadbands but ends with TimeValue
        /// and a rate deadband of 0, and a discrete Cyclic tag has all three deadbands zeroed.
        /// </summary>
        private static TagConfigurationInfo UpdateTagSpecificDetails(TagConfigurationInfo tagConfiguration)
        {
            if (tagConfiguration.TagType != (int)Constants.TagType.String)
            {
                // WideString is kept only for string tags and is cleared for every other type.
                tagConfiguration.WideString = false;
            }

            // Deadbands are kept only for Delta storage. Any other storage type has all three
            // zeroed.
            if (tagConfiguration.StorageType != (int)StorageType.Delta)
            {
                tagConfiguration.RateDeadband = 0;
                tagConfiguration.ValueDeadband = 0;
                tagConfiguration.TimeDeadband = 0;
            }

            if (tagConfiguration.TagType == (int)Constants.TagType.Discrete
                && tagConfiguration.StorageRate == 0)
            {
                // A discrete tag with a storage rate of 0 gets 10000.
                tagConfiguration.StorageRate = 10000; // InTouch default
            }

            // Only discrete Delta tags whose deadband is neither Auto nor MinDelta keep their
            // deadband settings. All other tags end up with TimeValue and a rate deadband of 0.
            if (!(tagConfiguration.TagType == (int)Constants.TagType.Discrete
                  && tagConfiguration.StorageType == (int)StorageType.Delta
                  && tagConfiguration.Deadband != (int)DeadbandType.Auto
                  && tagConfiguration.Deadband != (int)DeadbandType.MinDelta))
            {
                // For example, a discrete Delta tag with Deadband MinDelta ends here with
                // TimeValue and rate 0, while one with any other deadband, apart from Auto, keeps
                // it.
                tagConfiguration.Deadband = (int)DeadbandType.TimeValue;
                tagConfiguration.RateDeadband = 0;
            }

            return tagConfiguration;
        }

        /// <summary>
        /// Attaches tags to each server topic whose SourceId equals the tag's Source, then removes
        /// topics left without tags and servers left without topics. It works on a copied list of
        /// servers so it can filter before writing back into the options.
        /// </summary>
        private void AddTagsToConfiguration(IEnumerable<TagInfo> tagInfoList)
        {
            var ioServerList = new List<IOServerInfo>(this.processOptions.IOServers);
            foreach (var io in ioServerList)
            {
                foreach (var topicInfo in io.Topics)
                {
                    // Deferred query over the full tag list. Any enumerates it here, and
                    // AddTagsToTopic enumerates it again. A tag is offered to every topic whose
                    // SourceId equals its Source.
                    var selectedTagList = from mo in tagInfoList
                                          where mo.Source == topicInfo.SourceId
                                          select mo;

                    if (selectedTagList.Any())
                    {
                        this.AddTagsToTopic(selectedTagList, topicInfo);
                    }
                }

                var topics = io.Topics.ToList();
                // Removes topics whose Tag list is null or empty. The topic collection is rebuilt
                // in place only when something was removed.
                if (topics.RemoveAll(t => t.Tag == null || t.Tag.Count == 0) > 0)
                {
                    io.Topics.Clear();
                    topics.ForEach(io.Topics.Add);
                }
            }

            // Servers left with no topics are dropped. The options collection is then refilled in
            // place rather than replaced, so holders of that collection see the result.
            ioServerList.RemoveAll(t => t.Topics.Count == 0);

            this.processOptions.IOServers.Clear();
            foreach (var io in ioServerList)
            {
                this.processOptions.IOServers.Add(io);
            }
        }

        /// <summary>
        /// Builds the output configuration for each selected tag and appends the results to the
        /// topic's Tag list; entries already on that list stay.
        /// </summary>
        private void AddTagsToTopic(IEnumerable<TagInfo> selectedTagInfoList, IOTopicInfo topicInfo)
        {
            var tagConfigurationList = new List<TagConfigurationInfo>(selectedTagInfoList.Count());
            foreach (var tagInfo in selectedTagInfoList)
            {
                // AccessName must be set before FillTagConfigurationInfo, because the
                // configuration is built from the tag's fields.
                tagInfo.AccessName = topicInfo.SourceName;
                // Builds ConfigurationInfo from the tag's parsed fields, then adds its extended
                // properties.
                tagInfo.FillTagConfigurationInfo();
                tagInfo.FillExtendedProperties();

                var tagConfiguration = tagInfo.ConfigurationInfo;
                // This can also change the topic: a topic whose storage type is not Delta has its
                // Deadband set to TimeValue when its first tag is processed.
                tagConfiguration = UpdateTagDetails(topicInfo, tagConfiguration);

                // With an empty unique string, both branches leave the name as it is.
                if (this.processOptions.IsSuffix)
                {
                    // For example, with UniqueString "_X", a tag "Pump1" becomes "Pump1_X" when
                    // IsSuffix is true and "_XPump1" when it is false.
                    tagConfiguration.Name =
                        $"{tagConfiguration.Name}{this.processOptions.UniqueString}";
                }
                else
                {
                    tagConfiguration.Name =
                        $"{this.processOptions.UniqueString}{tagConfiguration.Name}";
                }

                tagConfigurationList.Add(tagConfiguration);
            }

            // Tags are added only after all of them are built, so an exception part way leaves the
            // topic's list unchanged.
            tagConfigurationList.ForEach(topicInfo.Tag.Add);
        }

        /// <summary>
        /// Puts every server that still has topics into one driver named after NodeName, with
        /// store-and-forward values taken from the historian parameters. The ServerConfiguration
        /// set here may later be replaced by MergeConfiguration.
        /// </summary>
        private IDASConfigurationInfo GetIDASConfiguration()
        {
            var driversInformation = new IODriverInfo()
            {
                Name = this.processOptions.NodeName,
                StoreForwardDuration = this.processOptions.HistorianParameters.StoreForwardDuration,
                BufferMemory = this.processOptions.HistorianParameters.BufferMemory,
                StoreForwardPath = this.processOptions.HistorianParameters.StoreForwardPath,
                MinMBThreshold = this.processOptions.HistorianParameters.StoreForwardThreshold
            };

            // Only servers that still have topics are written to the driver.
            this.processOptions.IOServers.Where(s => s.Topics.Count != 0).ToList()
                .ForEach(driversInformation.IOServers.Add);
            var configurationInfo = new IDASConfigurationInfo
            {
                ServerConfiguration = GetServerConfiguration(this.processOptions.HistorianParameters.ConnectionDetails),
                IODrivers = { driversInformation }
            };

            return configurationInfo;
        }

        /// <summary>
        /// Loads node, store-forward, affix, alarm query and transport settings from the [History]
        /// section into the options. bAffixEnabled is parsed unconditionally, so a missing key
        /// reads back empty and makes Convert.ToInt32 throw FormatException, which is printed and
        /// rethrown.
        /// </summary>
        private void ReadInTouchHistorianIni()
        {
            var iniFileName = this.processOptions.ImportFilePath;

            // Read values from History section of InTouch HistorianIni file.
            try
            {
                var sb = new StringBuilder(255);
                // The node name and store directory become empty strings when their keys are
                // absent.
                GetPrivateProfileString("History", "szHistorianNode", string.Empty, sb, 255, iniFileName);
                this.processOptions.NodeName = sb.ToString();
                sb.Clear();

                GetPrivateProfileString("History", "szHistoryStoreDirectory", string.Empty, sb, 255, iniFileName);
                this.processOptions.HistorianParameters.StoreForwardPath = sb.ToString();
                sb.Clear();

                GetPrivateProfileString("History", "bAffixEnabled", string.Empty, sb, 255, iniFileName);
                this.processOptions.TagAffix.Enabled = Convert.ToInt32(sb.ToString()) != 0;
                sb.Clear();

                if (this.processOptions.TagAffix.Enabled)
                {
                    GetPrivateProfileString("History", "bPrefixEnabled", string.Empty, sb, 255, iniFileName);
                    // bPrefixEnabled = 1 gives Mode 0 and any other number gives Mode 1. A missing
                    // key throws, as for every flag parsed here.
                    this.processOptions.TagAffix.Mode = Convert.ToInt32(sb.ToString()) == 1 ? 0 : 1;
                    sb.Clear();

                    GetPrivateProfileString("History", "szHistUniqueString", string.Empty, sb, 255, iniFileName);
                    // Read only when affixing is enabled; otherwise Mode and UniqueString keep
                    // their earlier values.
                    this.processOptions.TagAffix.UniqueString = sb.ToString();
                    sb.Clear();
                }

                GetPrivateProfileString("History", "szAlarmQuery", string.Empty, sb, 255, iniFileName);
                // Without the key, AlarmQuery is set to an empty string.
                this.processOptions.AlarmQuery = sb.ToString();
                sb.Clear();

                GetPrivateProfileString("History", "TcpPort", string.Empty, sb, 255, iniFileName);
                // An absent TcpPort falls back to 32568. The other optional keys below leave their
                // existing values when absent.
                if (!string.IsNullOrEmpty(sb.ToString()))
                {
                    // A value that is present but not a number throws, like the flags above.
                    this.processOptions.HistorianParameters.TcpPort = Convert.ToInt32(sb.ToString());
                }
                else
                {
                    this.processOptions.HistorianParameters.TcpPort = 32568;
                }

                sb.Clear();

                GetPrivateProfileString("History", "bEnableCompression", string.Empty, sb, 255, iniFileName);
                if (!string.IsNullOrEmpty(sb.ToString()))
                {
                    // Any non-zero number enables compression, for example "2".
                    this.processOptions.HistorianParameters.EnableCompression = Convert.ToInt32(sb.ToString()) != 0;
                }

                sb.Clear();

                GetPrivateProfileString("History", "ThrottlingNetWorkBandWidth", string.Empty, sb, 255, iniFileName);
                if (!string.IsNullOrEmpty(sb.ToString()))
                {
                    // Stored as read, with no range check; the same holds for the buffer,
                    // threshold and duration values below.
                    this.processOptions.HistorianParameters.Bandwidth = Convert.ToInt32(sb.ToString());
                }

                sb.Clear();

                GetPrivateProfileString("History", "PreprocessingBufferSize", string.Empty, sb, 255, iniFileName);
                if (!string.IsNullOrEmpty(sb.ToString()))
                {
                    this.processOptions.HistorianParameters.BufferMemory = Convert.ToInt32(sb.ToString());
                }

                sb.Clear();

                // The key name is read exactly as spelled here and must match the INI file.
                GetPrivateProfileString("History", "StoreForwardThreshhold", string.Empty, sb, 255, iniFileName);
                if (!string.IsNullOrEmpty(sb.ToString()))
                {
                    this.processOptions.HistorianParameters.StoreForwardThreshold = Convert.ToInt32(sb.ToString());
                }

                sb.Clear();

                GetPrivateProfileString("History", "StoreForwardMinDuration", string.Empty, sb, 255, iniFileName);
                if (!string.IsNullOrEmpty(sb.ToString()))
                {
                    this.processOptions.HistorianParameters.StoreForwardDuration = Convert.ToInt32(sb.ToString());
                }

                sb.Clear();
            }
            catch (Exception ex)
            {
                // The exception is printed to the console and rethrown. In
                // StartInTouchHistorianImport it then becomes a logged warning.
                Console.WriteLine(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Builds the alarm publisher configuration from the current options: one connection block
        /// with store-forward, bandwidth, port and compression values, plus the fixed
        /// priority-to-severity table. Unlike the IDAS driver, it carries no IO servers.
        /// </summary>
        private AlarmConfigurationInfo GetAlarmConfiguration()
        {
            var driversInformation = new IODriverInfoBase()
            {
                Name = this.processOptions.NodeName,
                StoreForwardDuration = this.processOptions.HistorianParameters.StoreForwardDuration,
                BufferMemory = this.processOptions.HistorianParameters.BufferMemory,
                Bandwidth = this.processOptions.HistorianParameters.Bandwidth,
                TCPPort = this.processOptions.HistorianParameters.TcpPort,
                EnableCompression = this.processOptions.HistorianParameters.EnableCompression,
                StoreForwardPath = this.processOptions.HistorianParameters.StoreForwardPath,
                MinMBThreshold = this.processOptions.HistorianParameters.StoreForwardThreshold,
            };
            var configurationInfo = new AlarmConfigurationInfo
            {
                ServerConfiguration =
                                         GetServerConfiguration(
                                             this.processOptions.HistorianParameters.ConnectionDetails),
                HistorianConnectionInfo = driversInformation,
                SeverityMapping = this.InitializeSeverityMapping()
            };

            return configurationInfo;
        }

        /// <summary>
        /// Returns a new mapping object on each call, so separate configurations never share one
        /// list.
        /// </summary>
        private SeverityMapping InitializeSeverityMapping()
        {
            // The four ranges are contiguous over priorities 1 to 999, and a higher priority
            // number gives a lower severity value. For example, priority 600 gives severity 2.
            var severityMapping = new SeverityMapping();

            // Map InTouch priority range 1 - 250 to HA alarm severity 4
            var severity4 = new Severity();
            severity4.FromPriority = 1;
            severity4.ToPriority = 250;
            severity4.Value = 4;
            severityMapping.Severity.Add(severity4);

            // Map InTouch priority range 251 - 500 to HA alarm severity 3
            var severity3 = new Severity();
            severity3.FromPriority = 251;
            severity3.ToPriority = 500;
            severity3.Value = 3;
            severityMapping.Severity.Add(severity3);

            // Map InTouch priority range 501 - 750 to HA alarm severity 2
            var severity2 = new Severity();
            severity2.FromPriority = 501;
            severity2.ToPriority = 750;
            severity2.Value = 2;
            severityMapping.Severity.Add(severity2);

            // Map InTouch priority range 751 - 999 to HA alarm severity 1
            var severity1 = new Severity();
            severity1.FromPriority = 751;
            severity1.ToPriority = 999;
            severity1.Value = 1;
            severityMapping.Severity.Add(severity1);

            return severityMapping;
        }

        /// <summary>
        /// Reads an existing IDAS output file only to recover its ServerConfiguration; tags and
        /// servers in the old file are not carried over. Read or parse errors are logged as
        /// warnings and ignored, leaving both the options and the configuration unchanged.
        /// </summary>
        private void MergeConfiguration(string fileName, IDASConfigurationInfo configuration = null)
        {
            var fi = new FileInfo(fileName);
            // With no existing file nothing is merged, and the connection details stay as given in
            // the options.
            if (!fi.Exists)
            {
                return;
            }

            try
            {
                IDASConfigurationInfo existingConfiguration;
                var readerSettings = new XmlReaderSettings { };
                using (var customConfigurationXmlReader = XmlReader.Create(fileName, readerSettings))
                {
                    var serializer = new XmlSerializer(typeof(IDASConfigurationInfo));
                    existingConfiguration =
                        (IDASConfigurationInfo)serializer.Deserialize(customConfigurationXmlReader);
                }

                // The existing file supplies the connection details only when none were given.
                // Explicit options always win.
                if (string.IsNullOrWhiteSpace(this.processOptions.HistorianParameters.ConnectionDetails))
                {
                    // Written into the shared options, so later configurations built from them
                    // carry the same details.
                    this.processOptions.HistorianParameters.ConnectionDetails =
                        existingConfiguration.ServerConfiguration;
                }

                if (configuration != null)
                {
                    // Applied even when the options already had details, which gives the value the
                    // builder used.
                    configuration.ServerConfiguration = this.processOptions.HistorianParameters.ConnectionDetails;
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        "Ignoring error that occured when merging configurations: {0}",
                        ex.Message));
            }
        }

        /// <summary>
        /// Same rules as MergeConfiguration, applied to a file read as AlarmConfigurationInfo; the
        /// resolved details are also written into the shared options.
        /// </summary>
        private void MergeAlarmConfiguration(string fileName, AlarmConfigurationInfo configuration)
        {
            var fi = new FileInfo(fileName);
            if (!fi.Exists)
            {
                return;
            }

            try
            {
                AlarmConfigurationInfo existingConfiguration;
                var readerSettings = new XmlReaderSettings { };
                using (var customConfigurationXmlReader = XmlReader.Create(fileName, readerSettings))
                {
                    var serializer = new XmlSerializer(typeof(AlarmConfigurationInfo));
                    existingConfiguration =
                        (AlarmConfigurationInfo)serializer.Deserialize(customConfigurationXmlReader);
                }

                if (string.IsNullOrWhiteSpace(this.processOptions.HistorianParameters.ConnectionDetails))
                {
                    this.processOptions.HistorianParameters.ConnectionDetails =
                        existingConfiguration.ServerConfiguration;
                }

                if (configuration != null)
                {
                    configuration.ServerConfiguration = this.processOptions.HistorianParameters.ConnectionDetails;
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        "Ignoring error that occured when merging configurations: {0}",
                        ex.Message));
            }
        }

        /// <summary>
        /// Parses the tag file into TagInfo objects. FileShare.ReadWrite lets the file be opened
        /// while another process has it open for writing.
        /// </summary>
        private IEnumerable<TagInfo> ReadTags()
        {
            var tagInfoList = new List<TagInfo>();
            using (var fileStream = new FileStream(
                                                   Path.Combine(
                                                                this.processOptions.InTouchApplicationPath,
                                                                this.processOptions.TagsFileName),
                                                   FileMode.Open,
                                                   FileAccess.Read,
                                                   FileShare.ReadWrite))
            {
                byte[] tagByteArray = null;
                // The first record only holds size information, so reading starts one record in.
                // Records are 512 bytes for versions below 9 and 1024 bytes otherwise, and the
                // skipped header is the same size.
                var size = Constants.TAGSIZE_VERSIONBELOW9;

                // InTouch first record is a size information.
                fileStream.Position = Constants.TAGSIZE_VERSIONBELOW9;

                // InTouch 10.5 x64 and above participates in supporting variable length tag/tagex record
                // For communication with InTouch < 10.5, tag/tagex offsetinfo is needed and InTouch less 
                // than 10.5 have fixed record size.
                if (this.processOptions.InTouchVersion < 9)
                {
                    tagByteArray = new byte[Constants.TAGSIZE_VERSIONBELOW9];
                }
                else
                {
                    tagByteArray = new byte[Constants.TAGSIZE];
                    // For InTouchVersion 9 or above, the first record starts at offset TAGSIZE,
                    // skipping a header of one full record.
                    fileStream.Position = Constants.TAGSIZE;
                    size = Constants.TAGSIZE;
                }

                // Each pass consumes one fixed-size record. TagFactory.CreateTag returns null for
                // records that are not to be imported, and these are skipped.
                while (fileStream.Position < fileStream.Length)
                {
                    // The same buffer is reused for every record, so anything TagFactory.CreateTag
                    // keeps from it has to be copied before the next read.
                    fileStream.Read(tagByteArray, 0, size);
                    var tagInfo = TagFactory.CreateTag(tagByteArray, this.processOptions);
                    if (tagInfo != null)
                    {
                        tagInfoList.Add(tagInfo);
                    }
                }
            }

            // Shrinks the capacity to the number of tags read before the list is returned as
            // IEnumerable.
            tagInfoList.TrimExcess();
            return tagInfoList;
        }

        /// <summary>
        /// Reads 512-byte extension records after a 512-byte header and copies each record's alarm
        /// comment onto the tag with the matching name, compared case-insensitively. The record
        /// size does not depend on InTouchVersion here.
        /// </summary>
        private void ReadTagExtensions(IEnumerable<TagInfo> tagInfoList)
        {
            using (var fileStream = new FileStream(
                                                   Path.Combine(
                                                                this.processOptions.InTouchApplicationPath,
                                                                this.processOptions.TagExtFileName),
                                                   FileMode.Open,
                                                   FileAccess.Read,
                                                   FileShare.ReadWrite))
            {
                // One buffer is reused for every record; the comment is copied out as a string
                // before the next read.
                var tagByteArray = new byte[512];

                // InTouch first record is a size information.
                fileStream.Position = 512;

                // Extension records are matched by position to TagFactory.TagNames. The two files
                // must be in the same order, and ElementAt throws if there are more extension
                // records than names.
                var index = 0;
                while (fileStream.Position < fileStream.Length)
                {
                    fileStream.Read(tagByteArray, 0, 512);

                    // alarm comment is already populated for Mapped memory tags
                    var almComment = tagByteArray.GetString(46, Constants.ALARMCOMMENTLENGHT);
                    // Each record searches the whole tag list, so the work grows with tags times
                    // records. Names whose records TagFactory skipped find no TagInfo and are
                    // passed over, but still advance the index.
                    var tagInfo = tagInfoList.FirstOrDefault(mo => mo.Name.Equals(
                            TagFactory.TagNames.ElementAt<string>(index),
                            StringComparison.OrdinalIgnoreCase));
                    if (tagInfo != null)
                    {
                        tagInfo.AlmComment = almComment;
                    }

                    index++;
                }
            }
        }

        /// <summary>
        /// Builds the supervisor entry that runs the IDAS executable with -uef and the quoted
        /// output path, which also serves as the pipe name. Any failure is rethrown as
        /// ArgumentException with the original message appended and no inner exception.
        /// </summary>
        private void WriteSupervisorConfiguration()
        {
            try
            {
                var customConfigurationFileName = Path.Combine(
                    this.processOptions.OutputFolder,
                    this.processOptions.OutputFileName);

                string publishedFromLocation = string.Empty;

                // PublishedFrom stays empty for application types other than these two.
                if (this.processOptions.ApplicationType.Equals(Constants.InTouchMode))
                {
                    publishedFromLocation = this.processOptions.InTouchApplicationPath;
                }
                else if (this.processOptions.ApplicationType.Equals(Constants.ImportMode))
                {
                    publishedFromLocation = this.processOptions.ImportFilePath;
                }

                // On a 64-bit system the executable path is ApplicationPath followed by "..\" and
                // the file name, so it is looked up one folder above ApplicationPath.
                ApplicationConfig applicationConfig = new ApplicationConfig()
                {
                    Path = Path.Combine(
                        this.processOptions.ApplicationPath,
                        Environment.Is64BitOperatingSystem ? @"..\" + Resources.IDASExeLiteral : Resources.IDASExeLiteral),
                    Arguments = "-uef \"" + customConfigurationFileName + "\"",
                    RestartCriteria = new RestartCriteria(),
                    PipeName = customConfigurationFileName,
                    ApplicationType = this.processOptions.ApplicationType,
                    PublishedFrom = publishedFromLocation
                };

                ConfigurationHelper.MergeConfiguration(applicationConfig, true);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"{Resources.UnableToWriteStartUpConfigFile} {ex.Message}");
            }
        }

        /// <summary>
        /// Like WriteSupervisorConfiguration, but for aahAlarmPublisher.exe with instance 0 and
        /// PublishedFrom always set to the application path, and it also starts the process.
        /// </summary>
        private void WriteAlarmPublisherSupervisorConfiguration()
        {
            try
            {
                var customConfigurationFileName = Path.Combine(
                    this.processOptions.AlarmPublisherOutputFolder,
                    this.processOptions.AlarmPublisherConfigurationFileName);

                ApplicationConfig applicationConfig = new ApplicationConfig()
                {
                    Path = Path.Combine(
                        this.processOptions.ApplicationPath,
                        Environment.Is64BitOperatingSystem ? @"..\aahAlarmPublisher.exe" : "aahAlarmPublisher.exe"),
                    Arguments = "-uef \"" + customConfigurationFileName + "\"",
                    RestartCriteria = new RestartCriteria(),
                    PipeName = customConfigurationFileName,
                    InstanceId = 0,
                    ApplicationType = this.processOptions.ApplicationType,
                    PublishedFrom = this.processOptions.InTouchApplicationPath
                };

                // The entry is registered before the process is started with -sid.
                ConfigurationHelper.MergeConfiguration(applicationConfig, true);

                // start up the Alarm Publisher
                Process.Start(applicationConfig.Path, "-sid");
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"{Resources.UnableToWriteStartUpConfigFile} {ex.Message}");
            }
        }

        /// <summary>
        /// Removes what CreateAlarmPublisherConfiguration added: the supervisor entry and the file.
        /// Nothing happens when the file does not exist, and the registry value written at creation
        /// is not changed here.
        /// </summary>
        private void RemoveAlarmPublisherConfiguration()
        {
            var configurationFileName = Path.Combine(
                this.processOptions.AlarmPublisherOutputFolder,
                this.processOptions.AlarmPublisherConfigurationFileName);

            if (File.Exists(configurationFileName))
            {
                // The supervisor entry whose pipe name equals the file path (case-insensitive) is
                // dropped first. The file is then deleted.
                var updatedConfiguration = new StartupConfig(ConfigurationHelper.ApplicationConfig.Applications
                    .Where(x => !x.PipeName.Equals(configurationFileName, StringComparison.InvariantCultureIgnoreCase))
                    .ToList().AsReadOnly());

                // Store updated configuration without alarm publisher
                ConfigurationHelper.WriteConfiguration(updatedConfiguration);

                File.Delete(configurationFileName);
            }
        }

        /// <summary>
        /// Runs the file import: the reader updates a flat XML file in OutputFolder, and the
        /// embedded XSLT turns it into the output configuration. It returns true on success and
        /// otherwise throws, and exceptions other than TagImportProcessorException become code 102.
        /// </summary>
        private bool MergeConfigurationXmlImport()
        {
            var configurationReader = new IDASConfigurationReader(this.processOptions);

            // The flat file lives beside the output and is deleted in the finally block below.
            var tempFilePath = Path.Combine(this.processOptions.OutputFolder, Constants.FLATFILENAME);
            var tagConfigurationOutputFile = Path.Combine(this.processOptions.OutputFolder, this.processOptions.OutputFileName);

            try
            {
                // update Flat XML file with tagExtOffset
                configurationReader.UpdateFlatXMLFile(tempFilePath);

                // The stylesheet is loaded and compiled on each call from the assembly's embedded
                // resource named Constants.XSLFULLNAME.
                using (var xsltReader = XmlReader.Create(Assembly.GetExecutingAssembly().GetManifestResourceStream(Constants.XSLFULLNAME)))
                {
                    XslCompiledTransform xslTransform = new XslCompiledTransform();
                    xslTransform.Load(xsltReader);
                    // Creates or overwrites the output file from the flat file.
                    xslTransform.Transform(tempFilePath, tagConfigurationOutputFile);
                }

                return true;
            }
            catch (Exception ex)
            {
                if (ex is TagImportProcessorException)
                {
                    throw;
                }

                throw new TagImportProcessorException(
                    $"{Resources.TagImportErrorMessage}\n{ex.Message}",
                    ex,
                    ErrorCodes.ImportTagsFailed);
            }
            finally
            {
                // Runs whether the transform succeeded or threw, so no flat file is left behind
                // after a failure.
                if (File.Exists(tempFilePath))
                {
                    File.Delete(tempFilePath);
                }
            }
        }
    }
}
