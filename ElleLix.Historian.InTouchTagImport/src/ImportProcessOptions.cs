namespace ElleLix.Historian.InTouchTagImport
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Security.Principal;
    using ElleLix.Historian.InTouchTagImport.IDASConfiguration;

    /// <summary>
    /// Options of one import run: what to read, how to filter and store the tags, and where the
    /// configuration files go.
    /// </summary>
    public class ImportProcessOptions
    {
        /// <summary>The IDAS configurations folder, which the publisher and its diagnostics read.</summary>
        private static readonly string ConfigurationsFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ElleLix", "Historian", "IDAS", "Configurations");

        /// <summary>
        /// Where the tags come from: the InTouch application folder (None), an XML or spreadsheet
        /// file (-F) or the InTouch history settings file (-DHIST).
        /// </summary>
        public enum FileImportMode
        {
            None,
            Xml,
            Excel,
            InTouchHistorianIni
        }

        /// <summary>
        /// Gets the current user's id (the Windows security identifier; under Mono, which has no
        /// WindowsIdentity.User, the user's numeric id).
        /// </summary>
        public static string GetCurrentUserID
        {
            get
            {
                using (var identity = WindowsIdentity.GetCurrent())
                {
                    try
                    {
                        return identity.User.Value;
                    }
                    catch (NotImplementedException)
                    {
                        return identity.Token.ToInt64().ToString(CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        public FileImportMode ImportMode { get; set; }

        public string ImportFilePath { get; set; }

        public string ApplicationType { get; set; }

        /// <summary>Gets or sets the folder of this program.</summary>
        public string ApplicationPath { get; set; } = AppDomain.CurrentDomain.BaseDirectory;

        public string InTouchApplicationPath { get; set; }

        public int InTouchVersion { get; set; }

        public string TagsFileName { get; set; } = InTouchHelper.TagsFileName;

        public string TagExtFileName { get; set; } = InTouchHelper.TagExtFileName;

        public bool CustomInputFile { get; set; }

        public bool CustomOutputFile { get; set; }

        /// <summary>Gets or sets the output folder, the IDAS configurations folder by default.</summary>
        public string OutputFolder { get; set; } = ConfigurationsFolder;

        public string OutputFileName { get; set; } = string.Format(CultureInfo.InvariantCulture, "idatacfg_{0}.xml", GetCurrentUserID);

        public string AlarmPublisherOutputFolder { get; set; } = ConfigurationsFolder;

        public string AlarmPublisherConfigurationFileName { get; set; } = string.Format(CultureInfo.InvariantCulture, "alarmcfg_{0}.xml", GetCurrentUserID);

        public bool QuietMode { get; set; }

        public string NodeName { get; set; } = Environment.MachineName;

        public TagFilters Filters { get; set; }

        public string[] SelectedTopics { get; set; }

        public List<IOServerInfo> IOServers { get; } = new List<IOServerInfo>();

        public Dictionary<string, FieldMap> InTouchFieldMap { get; set; }

        public HistorianParameters HistorianParameters { get; } = new HistorianParameters();

        public bool AlwaysAppend { get; set; }

        public bool IsSuffix { get; set; }

        public string UniqueString { get; set; } = string.Empty;

        public TagAffix TagAffix { get; set; } = new TagAffix();

        public string AlarmQuery { get; set; }

        public bool PublishAlarms { get; set; }

        public StorageType StorageType { get; set; } = StorageType.Delta;

        /// <summary>Gets or sets the storage rate in milliseconds.</summary>
        public long StorageRate { get; set; } = Constants.DEFAULTSTORAGERATE * 1000;

        public DeadbandType DeadbandType { get; set; } = DeadbandType.TimeValue;

        public uint TimeDeadband { get; set; }

        public uint ValueDeadband { get; set; }

        public uint RateDeadband { get; set; }
    }

    /// <summary>
    /// The historian connection and store-and-forward settings.
    /// </summary>
    public class HistorianParameters
    {
        public string ConnectionDetails { get; set; }

        public uint KeepAliveTimeout { get; set; }

        public string StoreForwardPath { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ElleLix", "Historian", "IDAS", "SF");

        public int StoreForwardThreshold { get; set; }

        public int StoreForwardDuration { get; set; }

        public int BufferMemory { get; set; }

        public int TcpPort { get; set; } = 32568;

        public bool EnableCompression { get; set; }

        public int Bandwidth { get; set; }
    }
}
