/*
 * Moves publisher entries from an older client startup XML into the hosting configuration, then
 * fills in missing application metadata. Main migrates only when the startup file exists, but it
 * updates the hosting configuration on every run. Migration rewrites the publisher executable
 * path, removes each moved node from the old XML and collects the pipe names of entries that have
 * arguments. Those names are then loaded as IDAS XML files, which get a proxy address taken once
 * from the registry. Entries that lack an application type or a published-from location get both
 * values derived from their pipe name.
 */
using Hosting.Common.ConfigurationHelper;
using Hosting.Common.Model;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Xml;

namespace HostingConfigMigrator
{
    class Program
    {
        static void Main(string[] args)
        {
            string aahClientConfigXMLPath = aahClientConfig.CAppManager.GetStartupConfigFilePath();
            if (File.Exists(aahClientConfigXMLPath))
            {
                MigrateConfiguration(aahClientConfigXMLPath);
            }
            UpdateHostingConfiguration();
        }

        private static void UpdateHostingConfiguration()
        {
            // The config name is the pipe name without its extension; an entry is rebuilt when
            // either ApplicationType or PublishedFrom is empty, and both values are recomputed
            // together.
            foreach (ApplicationConfig app in ConfigurationHelper.ApplicationConfig.Applications)
            {
                string configName = Path.GetFileNameWithoutExtension(app.PipeName);
                //If ApplicationType is empty we assume the configuration is not migrated
                if (string.IsNullOrEmpty(app.ApplicationType) || string.IsNullOrEmpty(app.PublishedFrom))
                {
                    (string applicationType, string publishedFrom) = GetPublishedApplicationTypeAndPath(configName);
                    // A new object is merged rather than the existing one being edited, copying
                    // only Arguments, Path, PipeName and RestartCriteria alongside the derived
                    // values.
                    ApplicationConfig applicationConfig = new ApplicationConfig()
                    {
                        Arguments = app.Arguments,
                        Path = app.Path,
                        PipeName = app.PipeName,
                        RestartCriteria = app.RestartCriteria,
                        ApplicationType = applicationType,
                        PublishedFrom = publishedFrom
                    };
                    ConfigurationHelper.MergeConfiguration(applicationConfig, true, null);
                }
            }
        }

        private static void MigrateConfiguration(string configXML)
        {
            List<string> idasConfig = new List<string>();
            List<aahClientConfig.AppNode> appNodes = new List<aahClientConfig.AppNode>();
            aahClientConfig.CAppManager.LoadNodeConfigFromXml(configXML, ref appNodes);
            foreach (aahClientConfig.AppNode appNode in appNodes)
            {
                // Only nodes whose path ends in HistorianPublisher\aahIDAS.exe are moved; all
                // other nodes stay in the old XML.
                if (appNode.Path.EndsWith("HistorianPublisher\\aahIDAS.exe"))
                {
                    // Split() with no arguments splits on whitespace, so an argument such as "a b"
                    // gives two parts and its pipe name is kept for the proxy update.
                    if (appNode.Argument.Split().Length > 1)
                    {
                        idasConfig.Add(appNode.PipeName);
                    }
                    ApplicationConfig applicationConfig = new ApplicationConfig()
                    {
                        Arguments = appNode.Argument,
                        Path = appNode.Path.Replace("HistorianPublisher", "InSightPublisher"),
                        PipeName = appNode.PipeName,
                    };
                    ConfigurationHelper.MergeConfiguration(applicationConfig, true, null);
                    //this is to ensure no residual configuration here
                    aahClientConfig.CAppManager.RemoveNodeConfigFromXml(appNode.PipeName);
                }
            }
            // Each recorded pipe name is passed on and loaded as the path of an IDAS XML file.
            UpdateIDASConfiguration(idasConfig);
        }

        private static void UpdateIDASConfiguration(List<string> configFiles)
        {
            string proxySettingValue = ReadProxySetting();
            if (!string.IsNullOrEmpty(proxySettingValue))
            {
                foreach (string fileName in configFiles)
                {
                    XmlDocument configXmlDocument = new XmlDocument();
                    // With no resolver, loading the file does not fetch external entities or DTDs.
                    configXmlDocument.XmlResolver = null;
                    configXmlDocument.Load(fileName);
                    XmlNode xmlIdasConfiguration = configXmlDocument.SelectSingleNode("/idasConfiguration");
                    // A non-empty details attribute gets the proxy appended; for example,
                    // "Server=h" with proxy "p" becomes "Server=h;ProxyServer=p". Files with an
                    // empty details attribute are left unsaved.
                    if (!string.IsNullOrEmpty(xmlIdasConfiguration.Attributes["details"].Value))
                    {
                        xmlIdasConfiguration.Attributes["details"].Value += ";ProxyServer=" + proxySettingValue;
                        configXmlDocument.Save(fileName);
                    }
                }
            }
        }

        /// <summary>
        /// Reads ProxyAddress from the 64-bit HKLM view and deletes it, so the proxy is appended to
        /// the IDAS files on only one run.
        /// </summary>
        private static string ReadProxySetting()
        {
            string value = string.Empty;
            // open the registry key as read-write access
            using (RegistryKey localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                if (localMachineKey != null)
                {
                    // The subkey is opened writable because the value is deleted after it is read.
                    using (RegistryKey subKey = localMachineKey.OpenSubKey(@"SOFTWARE\\ElleLix\\HistorianPublisher\\Setup", true))
                    {
                        if (subKey != null)
                        {
                            // Convert.ToString turns a missing (null) value into an empty string,
                            // which makes the caller skip the IDAS update.
                            value = Convert.ToString(subKey.GetValue("ProxyAddress"), CultureInfo.CurrentCulture);
                            subKey.DeleteValue("ProxyAddress", false);
                        }
                    }
                }
            }

            return value;
        }

        private static (string applicationType, string publishedFrom) GetPublishedApplicationTypeAndPath(string configurationName)
        {
            string applicationType = string.Empty;
            string publishedFrom = string.Empty;
            // Names containing idatacfg_ or alarmcfg_ are InTouch applications published from the
            // configured InTouch folder, which may be empty.
            if (configurationName.Contains("idatacfg_") || configurationName.Contains("alarmcfg_"))
            {
                applicationType = "InTouch Application";
                publishedFrom = ElleLix.Historian.InTouchTagImport.InTouchHelper.GetIntouchApplicationPath();
            }
            else
            {
                var windowsIdentity = WindowsIdentity.GetCurrent();
                string sid;
                try
                {
                    sid = windowsIdentity.User != null ? windowsIdentity.User.ToString() : string.Empty;
                }
                catch (NotImplementedException)
                {
                    // Mono has no SID; the tag import (ElleLix.Historian.InTouchTagImport) names the files
                    // with the user's numeric id instead.
                    sid = windowsIdentity.Token.ToInt64().ToString(CultureInfo.InvariantCulture);
                }

                // The SID and the single character before it are removed; for example,
                // "Book_S-1-5-21-1" with SID "S-1-5-21-1" gives "Book". An empty SID, or one found
                // at index 0, leaves the name unchanged.
                string configWithOutDomain = configurationName.IndexOf(sid) > 0 ? configurationName.Remove(configurationName.IndexOf(sid) - 1, sid.Length + 1) : configurationName;
                applicationType = "Excel";
                // Other configurations are taken to be Excel workbooks named after the trimmed
                // config name in the user's Documents folder.
                publishedFrom = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), configWithOutDomain) + ".xlsx";
            }
            return (applicationType, publishedFrom);
        }
    }
}
