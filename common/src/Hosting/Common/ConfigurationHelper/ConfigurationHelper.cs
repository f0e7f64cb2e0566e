namespace Hosting.Common.ConfigurationHelper
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;
    using Hosting.Common.Model;

    /// <summary>
    /// Reads and writes the hosting settings, an XML list of ApplicationConfig elements in
    /// common application data\ElleLix\Hosting\HostingSettings.xml.
    /// </summary>
    public static class ConfigurationHelper
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(List<ApplicationConfig>), new XmlRootAttribute("Applications"));

        public static string ConfigurationFilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ElleLix", "Hosting", "HostingSettings.xml");

        /// <summary>The current hosting settings; none when the file does not exist.</summary>
        public static StartupConfig ApplicationConfig => Read(ConfigurationFilePath);

        /// <summary>
        /// Adds the entry, or, when one with the same pipe name (case ignored) is there, replaces it
        /// if replaceExisting is set and keeps the old one otherwise. The settings are read from and
        /// written to configurationFile, or the hosting settings file when it is null.
        /// </summary>
        public static void MergeConfiguration(ApplicationConfig applicationConfig, bool replaceExisting, string configurationFile = null)
        {
            var path = configurationFile ?? ConfigurationFilePath;
            var applications = Read(path).Applications.ToList();
            var index = applications.FindIndex(a => string.Equals(a.PipeName, applicationConfig.PipeName, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                applications.Add(applicationConfig);
            }
            else if (replaceExisting)
            {
                applications[index] = applicationConfig;
            }

            Write(new StartupConfig(applications.AsReadOnly()), path);
        }

        public static void WriteConfiguration(StartupConfig startupConfig) => Write(startupConfig, ConfigurationFilePath);

        private static StartupConfig Read(string path)
        {
            if (!File.Exists(path))
            {
                return new StartupConfig(new List<ApplicationConfig>().AsReadOnly());
            }

            using (var stream = File.OpenRead(path))
            {
                return new StartupConfig(((List<ApplicationConfig>)Serializer.Deserialize(stream)).AsReadOnly());
            }
        }

        private static void Write(StartupConfig startupConfig, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var stream = File.Create(path))
            {
                Serializer.Serialize(stream, startupConfig.Applications.ToList());
            }
        }
    }
}
