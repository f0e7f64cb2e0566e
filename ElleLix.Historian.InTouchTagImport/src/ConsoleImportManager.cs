namespace ElleLix.Historian.InTouchTagImport
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using ElleLix.Diagnostics;
    using ElleLix.Historian.InTouchTagImport.IDASConfiguration;
    using ElleLix.Historian.InTouchTagImport.Properties;

    /// <summary>
    /// Class to process the command line import request.
    /// </summary>
    internal class ConsoleImportManager
    {
        /// <summary>
        /// Options relevant to the process to be used for import.
        /// </summary>
        private ImportProcessOptions processOptions;

        /// <summary>
        /// Instance variable to store the last error code. 
        /// </summary>
        private int lastErrorCode;

        /// <summary>
        /// Processes the import.
        /// </summary>
        /// <param name="args">Import parameters.</param>
        /// <returns>Returns an integer value indicating 0 if process is successful or the error code.</returns>
        internal int ProcessImport(string[] args)
        {
            // Stays 0 for every mode except the InTouch application path. There, a version
            // mismatch returns 201 and a missing application returns 85. Failures elsewhere
            // surface as exceptions.
            int result = 0;

            // Parse the input arguments.
            this.ParseArguments(args);

            // Checks if any default parameters is required to be set.
            this.SetDefaultOptions();

            // If the options is not correctly set, then we cannot proceed further.
            if (this.processOptions == null)
            {
                return ErrorCodes.InvalidArgument;
            }

            var processor = new TagImportProcessor(this.processOptions);

            // ImportMode is set only by -F or -DHIST, and whichever of them comes last wins. None
            // means neither was given, so tags are read from the InTouch application folder.
            switch (this.processOptions.ImportMode)
            {
                case ImportProcessOptions.FileImportMode.Xml:
                    // Constants.ImportMode is applied to both XML and spreadsheet imports.
                    this.processOptions.ApplicationType = Constants.ImportMode;
                    processor.StartXmlImport();
                    break;

                case ImportProcessOptions.FileImportMode.Excel:
                    this.processOptions.ApplicationType = Constants.ImportMode;

                    processor.StartExcelImport();
                    break;

                case ImportProcessOptions.FileImportMode.InTouchHistorianIni:
                    this.processOptions.ApplicationType = Constants.InTouchMode;
                    processor.StartInTouchHistorianImport();
                    break;

                case ImportProcessOptions.FileImportMode.None:
                    this.processOptions.ApplicationType = Constants.InTouchMode;

                    // Reads the configurations from InTouch application.
                    if (!this.ValidateInTouchApplication())
                    {
                        // If the validation failed due to an unsupported version, the configuration file is still written.
                        if (this.lastErrorCode == ErrorCodes.FailedToReadTagNameFile)
                        {
                            // With an unsupported version the configuration file is still written,
                            // and the caller gets 201 instead of 0.
                            processor.WriteToConfigFile();
                            result = this.lastErrorCode;
                        }
                        else
                        {
                            // Return the standard error when InTouch application is not available on this machine.
                            result = 85;
                        }
                    }
                    else
                    {
                        // Loads and filters IOServers before StartImport, which runs only once the
                        // application files and version have passed validation.
                        this.ReadDDEConfiguration();
                        processor.StartImport();
                    }

                    break;
            }

            return result;
        }

        /// <summary>
        /// Gets the deadband type from string value.
        /// </summary>
        /// <param name="value">Parameter value.</param>
        /// <returns>Instance of type <see cref="IDASConfiguration.DeadbandType"/>.</returns>
        private static IDASConfiguration.DeadbandType GetDeadbandType(string value)
        {
            IDASConfiguration.DeadbandType deadbandType;

            // Any value the enum does not accept becomes an ArgumentException that carries the raw
            // text.
            if (!value.TryParseEnum<IDASConfiguration.DeadbandType>(out deadbandType))
            {
                throw new ArgumentException(
                   string.Format(CultureInfo.CurrentCulture, Resources.InvalidDeadbandType, value));
            }

            return deadbandType;
        }

        /// <summary>
        /// Gets the deadband value.
        /// </summary>
        /// <param name="value">Input value.</param>
        /// <returns>Returns the value.</returns>
        private static uint GetDeadbandValue(string value)
        {
            uint result;

            // Parsed with the current culture. Negative, fractional or larger than 4294967295
            // values fail and are reported as ArgumentException.
            if (!uint.TryParse(value, out result))
            {
                throw new ArgumentException(
                   string.Format(CultureInfo.CurrentCulture, Resources.InvalidDeadbandValue, value));
            }

            return result;
        }

        /// <summary>
        /// Gets a default IO server for the given node and server name.
        /// </summary>
        /// <param name="nodeName">The node name.</param>
        /// <param name="serverName">The server name.</param>
        /// <param name="sourceId">The source id.</param>
        /// <returns>Returns instance of type <see cref="IOServerInfo"/>.</returns>
        private static IOServerInfo GetDefaultIOServer(string nodeName, string serverName, int sourceId)
        {
            var server = new IOServerInfo() { ApplicationName = "View", ComputerName = nodeName, ProtocolType = Constants.PROTOCOLSUITELINK };
            // The topic is named "TagName", so a -T list must include "TagName" or FilterTopics
            // drops this server.
            var topic = new IOTopicInfo { SourceId = sourceId, SourceName = serverName, Name = "TagName" };

            server.Topics.Add(topic);
            return server;
        }

        /// <summary>
        /// Gets the storage type from the given value.
        /// </summary>
        /// <param name="value">Given value.</param>
        /// <returns>The enum value.</returns>
        private static StorageType GetStorageMethod(string value)
        {
            StorageType result;

            if (!value.TryParseEnum<StorageType>(out result))
            {
                throw new ArgumentException(
                    string.Format(CultureInfo.CurrentCulture, Resources.InvalidStorageMethod, value));
            }

            return result;
        }

        /// <summary>
        /// Gets the storage rate from the parameter value.
        /// </summary>
        /// <param name="storageRate">Given storage rate.</param>
        /// <returns>Storage rate in milliseconds.</returns>
        private static long GetStorageRate(string storageRate)
        {
            // The value is in seconds and must parse as an unsigned integer.
            uint value;
            if (!uint.TryParse(storageRate, out value))
            {
                throw new ArgumentException(Resources.InvalidStorageRateValue);
            }

            // Only the predefined rates are accepted, for example 30 becomes 30000 ms. The
            // largest, 3600, gives 3600000, well inside uint, so the multiplication cannot
            // overflow.
            if (Constants.StorageRates.Contains(value))
            {
                // Converts seconds to milliseconds.
                return value * 1000;
            }

            // A rate outside the list is not rejected. It silently falls back to 10 s, giving
            // 10000 ms.
            return Constants.DEFAULTSTORAGERATE * 1000;
        }

        /// <summary>
        /// Gets TagFilter set actions.
        /// </summary>
        /// <returns>Returns a dictionary of TagFilter set actions.</returns>
        private static Dictionary<TagFilter, Action<TagFilters>> GetTagFilterSetActions()
        {
            // A new dictionary is built per call. Each LOGGEDONLY entry also sets its base
            // category flag, so the category stays selected while only logged tags are kept.
            return new Dictionary<TagFilter, Action<TagFilters>>
                        {
                            { TagFilter.ALL, t => t.AllTags = true },
                            { 
                                TagFilter.ALLLOGGEDONLY, t => 
                                {
                                    t.AllTagsLogged = true;
                                    t.AllTags = true;
                                }     
                            },
                            { TagFilter.PLANTIO, t => t.PlantIOTags = true },
                            { 
                                TagFilter.PLANTIOLOGGEDONLY, t => 
                                {
                                    t.PlantIOTagsLogged = true;
                                    t.PlantIOTags = true;
                                }
                            },
                            { TagFilter.SYSTEM, t => t.SystemTags = true },
                            { TagFilter.MEMORY, t => t.MemoryTags = true },
                            {
                                TagFilter.MEMORYLOGGEDONLY, t =>
                                {
                                    t.MemoryTagsLogged = true;
                                    t.MemoryTags = true;
                                }
                            },
                            { TagFilter.None, t => { throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidTagCategorySpecified, TagFilter.None)); } } 
                       };
        }

        /// <summary>
        /// Adds well known items (system and memory).
        /// </summary>
        private void AddSystemMemoryServers()
        {
            // AllTags covers memory and system tags. The return keeps the Memory server from being
            // added a second time by the check below.
            if (this.processOptions.Filters.AllTags)
            {
                this.processOptions.IOServers.Add(GetDefaultIOServer(this.processOptions.NodeName, "Memory", 0));
                return;
            }

            if (this.processOptions.Filters.MemoryTags ||
                this.processOptions.Filters.SystemTags)
            {
                this.processOptions.IOServers.Add(GetDefaultIOServer(this.processOptions.NodeName, "Memory", 0));
            }
        }

        /// <summary>
        /// Filters the topics specified by the users.
        /// </summary>
        private void FilterTopics()
        {
            // Without -T, or when -T held only commas, every topic is kept.
            if (this.processOptions.SelectedTopics != null &&
                this.processOptions.SelectedTopics.Any())
            {
                this.processOptions.IOServers.ForEach(
                    s =>
                    {
                        // Works on a copy so s.Topics is not modified while RemoveAll runs. Names
                        // must match exactly and case-sensitively, and a space after a comma in -T
                        // stays part of the name.
                        var selectedTopics = s.Topics.ToList();

                        var removedCount = selectedTopics.RemoveAll(t =>
                                                    !this.processOptions.SelectedTopics.Contains(t.Name));

                        // Adds back only selected topics.
                        if (removedCount > 0)
                        {
                            s.Topics.Clear();
                            selectedTopics.ForEach(s.Topics.Add);
                        }
                    });

                // Now remove all the topics for which server config is empty.
                foreach (var s in this.processOptions.IOServers
                    .Where(s => s.Topics == null || s.Topics.Count == 0).ToArray())
                {
                    this.processOptions.IOServers.Remove(s);
                }
            }
        }

        /// <summary>
        /// Parses the input arguments and assigns to appropriate member variables.
        /// </summary>
        /// <param name="argument">Argument value.</param>
        /// <param name="args">Input arguments.</param>
        /// <param name="i">Current index position in arguments array.</param>
        private void ParseArgument(string argument, string[] args, ref int i)
        {
            // The argument arrives trimmed and upper-cased, so every flag comparison below uses
            // upper-case names.
            if (!argument.StartsWith("-", StringComparison.CurrentCultureIgnoreCase))
            {
                throw new ArgumentException(Resources.InvalidArguments);
            }

            // For Q no value needs to be passed.
            if (Array.IndexOf(new[] { "-Q", "-QUIET" }, argument) >= 0)
            {
                this.processOptions.QuietMode = true;
                return;
            }

            string value = null;
            // The next token is taken as the value only when it does not start with "-". A value
            // such as "-5" is read as a flag instead, and this flag then fails for lacking a
            // value.
            if ((i + 1) < args.Length && !args[i + 1].StartsWith("-", StringComparison.CurrentCultureIgnoreCase))
            {
                value = args[i + 1];
                // Advancing i through the ref parameter makes the loop in ParseArguments skip the
                // consumed value.
                i++;
            }

            if (value == null)
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidFlagValueSpecified, argument));
            }

            if (!this.SetArgument(argument, value.Trim()))
            {
                throw new ArgumentException(Resources.InvalidArguments);
            }
        }

        /// <summary>
        /// Parses the arguments.
        /// </summary>
        /// <param name="args">Input arguments.</param>
        private void ParseArguments(string[] args)
        {
            // Initializes the process options.
            this.processOptions = new ImportProcessOptions();

            // With no arguments the options keep their defaults, and SetDefaultOptions fills in
            // the application path and filters.
            if (args == null || args.Length == 0)
            {
                return;
            }

            for (int i = 0; i < args.Length; i++)
            {
                // Only the flag is upper-cased. Values are read from args unchanged apart from
                // Trim.
                var argument = args[i].Trim().ToUpperInvariant();
                this.ParseArgument(argument, args, ref i);
            }
        }

        /// <summary>
        /// Process the cloud connection options.
        /// </summary>
        /// <param name="argument">Argument value.</param>
        /// <param name="value">Corresponding value.</param>
        private bool ProcessCloudConnectionOptions(string argument, string value)
        {
            try
            {
                switch (argument)
                {
                    case "-D":
                        this.processOptions.HistorianParameters.ConnectionDetails = value;
                        break;

                    case "-KEEPALIVETIMEOUT":
                        // Only FormatException is converted below. A negative or too large number
                        // raises OverflowException unchanged.
                        this.processOptions.HistorianParameters.KeepAliveTimeout = Convert.ToUInt32(value, CultureInfo.CurrentCulture);
                        break;

                    default:
                        return false;
                }
            }
            catch (FormatException)
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidArgumentValue, value, argument));
            }

            return true;
        }

        /// <summary>
        /// Process the AlarmQuery options.
        /// </summary>
        /// <param name="argument">Argument value.</param>
        /// <param name="value">Corresponding value.</param>
        private bool ProcessAlarmQueryOptions(string argument, string value)
        {
            try
            {
                switch (argument)
                {
                    case "-A":
                        // Giving an alarm query also turns alarm publishing on.
                        this.processOptions.AlarmQuery = value;
                        this.processOptions.PublishAlarms = true;
                        break;
                    case "-KEEPALIVETIMEOUT":
                        this.processOptions.HistorianParameters.KeepAliveTimeout = Convert.ToUInt32(value, CultureInfo.CurrentCulture);
                        break;
                    default:
                        return false;
                }
            }
            catch (FormatException)
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidArgumentValue, value, argument));
            }

            return true;
        }

        /// <summary>
        /// Processes the historian options.
        /// </summary>
        /// <param name="argument">Argument value.</param>
        /// <param name="value">Corresponding value.</param>
        /// <returns>Boolean indicating success.</returns>
        private bool ProcessHistorianOptions(string argument, string value)
        {
            try
            {
                switch (argument)
                {
                    case "-SP":              
                        this.processOptions.HistorianParameters.StoreForwardPath = value;
                        break;

                    case "-ST":
                        // Only FormatException is converted below. Out-of-range numbers raise
                        // OverflowException.
                        this.processOptions.HistorianParameters.StoreForwardThreshold = Convert.ToInt32(value, CultureInfo.CurrentCulture);
                        break;

                    case "-SD":
                        this.processOptions.HistorianParameters.StoreForwardDuration = Convert.ToInt32(value, CultureInfo.CurrentCulture);
                        break;

                    case "-BM":
                        this.processOptions.HistorianParameters.BufferMemory = Convert.ToInt32(value, CultureInfo.CurrentCulture);
                        break;

                    default:
                        return false;
                }
            }
            catch (FormatException)
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidArgumentValue, value, argument));
            }

            return true;
        }

        /// <summary>
        /// Process the storage options.
        /// </summary>
        /// <param name="argument">Argument value.</param>
        /// <param name="value">Corresponding value.</param>
        /// <returns>Returns a boolean value indicating whether the flag is processed or not.</returns>
        private bool ProcessStorageOptions(string argument, string value)
        {
            switch (argument)
            {
                case "-SM":
                    // Storage flags can be given in any order. SetStorageOptions later copies the
                    // collected values onto every topic.
                    this.processOptions.StorageType = GetStorageMethod(value);
                    break;
                case "-SR":
                    this.processOptions.StorageRate = GetStorageRate(value);
                    break;
                case "-DB":
                    this.processOptions.DeadbandType = GetDeadbandType(value);
                    break;
                case "-TD":
                    this.processOptions.TimeDeadband = GetDeadbandValue(value);
                    break;
                case "-VD":
                    this.processOptions.ValueDeadband = GetDeadbandValue(value);
                    break;
                case "-RD":
                    this.processOptions.RateDeadband = GetDeadbandValue(value);
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the DDE configuration file and updates the processor with the IO servers.
        /// </summary>
        private void ReadDDEConfiguration()
        {
            // Reads the DDE configuration file.
            var reader = new DDEConfigurationReader();
            // The path may end with a backslash when it came from -P.
            var ioServers = reader.Read(this.processOptions.InTouchApplicationPath);

            // Is there any default servers in the config files, then overwrite otherwise add.
            if (ioServers != null)
            {
                this.processOptions.IOServers.Clear();
                ioServers.ForEach(s => this.processOptions.IOServers.Add(s));
            }

            // Adds system and memory tags as memory servers.
            this.AddSystemMemoryServers();

            // Filters the Topics specified.
            this.FilterTopics();

            // Just sets the storage options.
            this.SetStorageOptions();
        }

        /// <summary>
        /// Gets/set the TagFileName based on the values parsed from the option -P.
        /// </summary>
        /// <param name="value">The user input.</param>
        private void SetApplicationPath(string value)
        {
            // A value with an extension is treated as the tags file. For example "C:\App\tags.dat"
            // gives path "C:\App" and file "tags.dat". A folder name containing a dot is treated
            // the same way.
            if (!string.IsNullOrEmpty(Path.GetExtension(value)))
            {
                this.processOptions.InTouchApplicationPath = Path.GetDirectoryName(value);
                this.processOptions.TagsFileName = Path.GetFileName(value);
            }
            else
            {
                // A folder path gets a trailing backslash, so "C:\App" becomes "C:\App\".
                if (!value.EndsWith(@"\", StringComparison.CurrentCulture))
                {
                    value += @"\";
                }

                this.processOptions.InTouchApplicationPath = value;
            }

            this.processOptions.CustomInputFile = true;
        }

        /// <summary>
        /// Sets the argument.
        /// </summary>
        /// <param name="argument">Argument.</param>
        /// <param name="value">Value.</param>
        /// <returns>True if the argument is processed.</returns>
        private bool SetArgument(string argument, string value)
        {
            // First check if this is one of the known pub config parameters, if not proceed.
            if (this.ProcessHistorianOptions(argument, value))
            {
                return true;
            }

            // First check if this is one of the known cloud connection parameters, if not proceed.
            if (this.ProcessCloudConnectionOptions(argument, value))
            {
                return true;
            }

            // Storage Options.
            if (this.ProcessStorageOptions(argument, value))
            {
                return true;
            }

            // Process alarm query options.
            if (this.ProcessAlarmQueryOptions(argument, value))
            {
                return true;
            }

            // SetImportOptions throws for any flag left unmatched, so reaching the return means
            // the flag was handled.
            this.SetImportOptions(argument, value);
            return true;
        }

        /// <summary>
        /// Sets the default options.
        /// </summary>
        private void SetDefaultOptions()
        {
            // Gets the default options.
            this.processOptions = this.processOptions ?? new ImportProcessOptions();
            // File import modes need neither an InTouch application path nor tag filters.
            if (this.processOptions.ImportMode != ImportProcessOptions.FileImportMode.None)
            {
                return;
            }

            // If the InTouch application path is not specified.
            if (string.IsNullOrEmpty(this.processOptions.InTouchApplicationPath))
            {
                // Looked up only when -P was not given. If no path is found, this fails with error
                // 104.
                this.processOptions.InTouchApplicationPath = InTouchHelper.GetIntouchApplicationPath();
                if (string.IsNullOrEmpty(this.processOptions.InTouchApplicationPath))
                {
                    throw new TagImportProcessorException(Resources.InvalidInTouchApplicationPath, ErrorCodes.IntouchPathNotFound);
                }
            }

            // If the tag filter flags are not set.
            if (this.processOptions.Filters == null)
            {
                // With no usable -C value, all logged tags are imported.
                this.processOptions.Filters = new TagFilters { AllTags = true, AllTagsLogged = true };
            }
        }

        /// <summary>
        /// Sets the import options for configuring the IO Servers.
        /// </summary>
        /// <param name="argument">Argument flag.</param>
        /// <param name="value">Value corresponding.</param>
        private void SetImportOptions(string argument, string value)
        {
            // If the argument had not been matched against any of the known flags then check
            // against the import option flags.
            switch (argument)
            {
                case "-N":
                    this.processOptions.NodeName = value;
                    break;
                case "-P":
                    this.SetApplicationPath(value);
                    break;
                case "-C":
                    this.SetTagFilters(value);
                    break;
                case "-T":
                    // Empty entries are dropped, so "-T ," gives an empty list, which FilterTopics
                    // treats as no topic filter.
                    this.processOptions.SelectedTopics = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    break;
                case "-PREFIX":
                    // -PREFIX and -SUFFIX share the same fields, so the later of the two wins.
                    this.processOptions.AlwaysAppend = true;
                    this.processOptions.IsSuffix = false;
                    this.processOptions.UniqueString = value;
                    break;
                case "-SUFFIX":
                    this.processOptions.AlwaysAppend = true;
                    this.processOptions.IsSuffix = true;
                    this.processOptions.UniqueString = value;
                    break;
                case "-O":
                    // Order matters with -F. A later -F replaces OutputFileName, and a later -O
                    // replaces the name -F generated.
                    this.SetOutputFile(value);
                    break;
                case "-F":
                    this.SetImportFiles(value);
                    break;
                case "-DHIST":
                    this.SetInTouchHistorianIniMode(value);
                    break;
                default:
                    throw new ArgumentException(Resources.InvalidArguments);
            }
        }

        /// <summary>
        /// Sets the output file path.
        /// </summary>
        /// <param name="value">Value containing the file name of path.</param>
        private void SetOutputFile(string value)
        {
            if (!string.IsNullOrEmpty(Path.GetExtension(value)))
            {
                this.processOptions.OutputFolder = Path.GetDirectoryName(value);
                this.processOptions.OutputFileName = Path.GetFileName(value);
            }
            else
            {
                if (!value.EndsWith(@"\", StringComparison.CurrentCulture))
                {
                    value += @"\";
                }

                this.processOptions.OutputFolder = value;
            }

            this.processOptions.CustomOutputFile = true;
        }

        /// <summary>
        /// Sets the storage options.
        /// </summary>
        private void SetStorageOptions()
        {
            // Every topic gets the same global storage settings, whatever it held before.
            foreach (var server in this.processOptions.IOServers)
            {
                foreach (var topic in server.Topics)
                {
                    topic.StorageType = this.processOptions.StorageType;
                    topic.StorageRate = this.processOptions.StorageRate;
                    topic.Deadband = this.processOptions.DeadbandType;
                    topic.RateDeadband = this.processOptions.RateDeadband;
                    topic.ValueDeadband = this.processOptions.ValueDeadband;
                    topic.TimeDeadband = this.processOptions.TimeDeadband;
                }
            }
        }

        /// <summary>
        /// Sets the tag filter.
        /// </summary>
        /// <param name="value">The value specified.</param>
        private void SetTagFilters(string value)
        {
            // Gets the TagFilterSetActions.
            var tagFilters = GetTagFilterSetActions();

            var atLeastOneSet = false;
            // A fresh object per -C means a repeated -C replaces the earlier one. Several
            // categories in one value combine, for example "MEMORY,SYSTEM" sets both MemoryTags
            // and SystemTags.
            var tagObj = new TagFilters();
            foreach (var tag in value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                TagFilter tagFilter;
                if (tag.TryParseEnum<TagFilter>(out tagFilter))
                {
                    atLeastOneSet = true;

                    // Sets the appropriate flags (action).
                    tagFilters[tagFilter](tagObj);
                }
                else
                {
                    // A single unknown entry rejects the whole -C value.
                    throw new ArgumentException(
                       string.Format(CultureInfo.CurrentCulture, Resources.InvalidTagCategorySpecified, tag));
                }
            }

            // A value holding only commas leaves Filters unchanged.
            if (atLeastOneSet)
            {
                this.processOptions.Filters = tagObj;
            }
        }

        /// <summary>
        /// Validates InTouch application path and its important files exits.
        /// </summary>
        /// <returns>Returns false if the validation fails.</returns>
        private bool ValidateInTouchApplication()
        {
            string appPath = this.processOptions.InTouchApplicationPath;
            if (!appPath.EndsWith(@"\", StringComparison.CurrentCulture))
            {
                appPath += @"\";
            }

            // Checks if dde.cfg is present or not.
            if (!File.Exists(Path.Combine(appPath, "dde.cfg")))
            {
                throw new TagImportProcessorException(Resources.DDECONFIGLOADERROR, ErrorCodes.DdeConfigFileNotFound);
            }

            // Checks if vers_res.inf is present or not.
            if (!File.Exists(Path.Combine(appPath, "vers_res.inf")))
            {
                throw new TagImportProcessorException(Resources.VERS_RES_FILELOADERROR, ErrorCodes.VersionFileNotFound);
            }

            // Checks if tagname.dat is present or not.
            if (!File.Exists(Path.Combine(appPath, this.processOptions.TagsFileName)))
            {
                throw new TagImportProcessorException(Resources.TAGNAMELOADERROR, ErrorCodes.TagNameFileNotFound);
            }

            return this.ValidateInTouchVersion();
        }

        /// <summary>
        /// Validates the Intouch version.
        /// </summary>
        /// <returns>Returns true, if the installed version is supported.</returns>
        private bool ValidateInTouchVersion()
        {
            // Stays -1 when the helper does not report a version. It is stored in the options even
            // on failure, so the configuration written for error 201 carries it.
            int version = -1;
            bool result = InTouchHelper.IsValidInTouchVersionInstalled(this.processOptions.InTouchApplicationPath, ref version);
            if (!result)
            {
                // ProcessImport checks for 201 to decide whether to write the configuration file
                // anyway.
                this.lastErrorCode = ErrorCodes.FailedToReadTagNameFile;

                // Log a message.
                Logger.LogError(string.Format(
                    "InTouch Application version is not supported for publishing the data (application path: {0}), detected version: {1}, supported version: 6.x onwards.",
                    this.processOptions.InTouchApplicationPath,
                    version));               
            }

            this.processOptions.InTouchVersion = version;
            return result;
        }

        /// <summary>
        /// This method will populate the import file information and the related output settings.
        /// </summary>
        /// <param name="value">Input file.</param>
        private void SetImportFiles(string value)
        {
            if (File.Exists(value))
            {
                string extension = Path.GetExtension(value);
                this.processOptions.ImportFilePath = value;
                // Only .xls and .xlsx, in any case, select spreadsheet import. Every other
                // extension, for example .csv, is read as XML.
                this.processOptions.ImportMode = ".xls".Equals(extension, StringComparison.OrdinalIgnoreCase) ||
                                                 ".xlsx".Equals(extension, StringComparison.OrdinalIgnoreCase)
                                                ? ImportProcessOptions.FileImportMode.Excel : ImportProcessOptions.FileImportMode.Xml;
                // For example "tags.xlsx" gives "tags_<user id>.xml".
                this.processOptions.OutputFileName = string.Format(
                    CultureInfo.InvariantCulture, "{0}_{1}.xml", Path.GetFileNameWithoutExtension(value), ImportProcessOptions.GetCurrentUserID);
                // Appends to the current path, so -SP must come before -F. A later -SP replaces
                // the whole path and drops this subfolder.
                this.processOptions.HistorianParameters.StoreForwardPath = Path.Combine(this.processOptions.HistorianParameters.StoreForwardPath, Path.GetFileNameWithoutExtension(value));

                return;
            }

            throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidFilePathSpecified, value));
        }

        private void SetInTouchHistorianIniMode(string value)
        {
            // The file must exist, and its path must end with "dhistcfg.ini" in any case.
            if (File.Exists(value) && value.EndsWith("dhistcfg.ini", StringComparison.InvariantCultureIgnoreCase))
            {
                this.processOptions.ImportMode = ImportProcessOptions.FileImportMode.InTouchHistorianIni;
                // Alarm publisher output goes beside the settings file, so "C:\cfg\dhistcfg.ini"
                // gives "C:\cfg".
                this.processOptions.AlarmPublisherOutputFolder = new FileInfo(value).Directory.FullName;
                this.processOptions.ImportFilePath = new FileInfo(value).FullName;
                return;
            }
            throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidFilePathSpecified, value));
        }
    }
}
