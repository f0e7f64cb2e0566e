/*
 * Finds product configuration files through the registry and reads proxy settings and IDAS
 * connection markers from them. GetReplicationConfig and GetPublisherConfig turn registry entries
 * into config file paths. GetAppConfiguration opens such a file with the .NET configuration API
 * and writes what its defaultProxy section says into ProxyConfig's static properties, which the
 * caller must reset first and read afterwards. The connection-string scan works on its own over a
 * folder of XML files. Most failures are logged and turned into an empty string, null or false
 * instead of being thrown.
 */
#pragma warning disable CA1416
namespace Melnovo.Diagnostics
{
    using global::Melnovo.Diagnostics.Properties;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Xml;

    using Microsoft.Win32;

    public static class XmlConfig
    {
        /// <summary>
        /// Registry path prefix, set once by the static constructor and used only by
        /// GetReplicationConfig.
        /// </summary>
        private static string strBasePath;

        static XmlConfig()
        {
            // On a 64-bit OS the Wow6432Node branch is read, where 32-bit installers write under
            // HKLM\SOFTWARE; 32-bit Windows has no such branch, so plain SOFTWARE is used.
            if (Environment.Is64BitOperatingSystem)
            {
                strBasePath = @"SOFTWARE\Wow6432Node";
            }
            else
            {
                strBasePath = "SOFTWARE";
            }
        }
        /// <summary>
        /// Writes one line per IDAS file that has a details attribute, stating only that a
        /// connection exists; a null from the scan means it failed and was already logged.
        /// </summary>
        public static void WriteConsoleConnectionStringFromFile()
        {
            var connectionString = GetConnectionStringFromFile();

            if (connectionString != null)
            {
                foreach (string fileName in connectionString.Keys)
                {
                    Logger.Info("IdasConfiguration- File: " + fileName + "  Connection: Exists");
                }
            }
        }
        /// <summary>
        /// Maps each *.xml file under the IDAS Configurations folder in CommonApplicationData to
        /// its details attribute value. A missing folder gives an empty dictionary; an error on any
        /// one file ends the whole scan, is logged, and gives null, dropping the results found so
        /// far.
        /// </summary>
        private static Dictionary<string, string> GetConnectionStringFromFile()
        {
            try
            {
                var connectionString = new Dictionary<string, string>();
                string configPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                configPath += @"\ElleLix\Historian\IDAS\Configurations";
                if (System.IO.Directory.Exists(configPath))
                {
                    // GetFiles returns each path once, so the Add below cannot hit a duplicate
                    // key.
                    var files = System.IO.Directory.GetFiles(configPath, "*.xml");
                    foreach (var filePath in files)
                    {
                        XmlDocument xDoc = new XmlDocument();
                        XmlReaderSettings settings = new XmlReaderSettings();
                        // Ignore skips a DOCTYPE instead of throwing, as the default Prohibit
                        // setting would.
                        settings.DtdProcessing = DtdProcessing.Ignore;
                        // The reader is disposed once loaded, so no file stays open.
                        using (XmlReader xReader = XmlReader.Create(filePath, settings))
                        {
                            xDoc.Load(xReader);
                        }

                        //since we aren't sure if the document consumed is a IDAS configuration diocument first check for node name
                        //match to IDAS translating the node name to lower case.
                        XmlNode node = xDoc.SelectSingleNode("*[translate(local-name(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz') = 'idasconfiguration']");

                        //we found a idas configuration node, now check for connection string
                        if (node != null)
                        {
                            // The XPath above, run from the document node, can match only the root
                            // element, and translate lower-cases ASCII letters so any casing of
                            // idasconfiguration matches. Here the attribute name is also matched
                            // ignoring case, and only the first match is kept.
                            var conn = node.Attributes.Cast<XmlAttribute>().Where(a => a.Name.Equals("details", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                            if (conn != null)
                            {
                                connectionString.Add(filePath, conn.Value);
                            }

                        }
                    }

                }
                return connectionString;
            }
            catch (Exception e)
            {
                Logger.ExceptionMSG("GetConnectionStringFromFile: Exception-" + e.Message);
            }
            return null;
        }
        /// <summary>
        /// Appends file to the InstallPath value under strBasePath by plain concatenation:
        /// 'D:\Hist\' with 'x64\aahReplication.exe.config' gives
        /// 'D:\Hist\x64\aahReplication.exe.config'. A missing key or value gives an empty string,
        /// which callers read as not installed.
        /// </summary>
        private static string GetReplicationConfig(string file)
        {
            try
            {
                using var regkey = Registry.LocalMachine.OpenSubKey(strBasePath + @"\ElleLix\Historian\Setup");
                if (regkey != null)
                {
                    object value = regkey.GetValue("InstallPath");
                    if (value != null)
                    {
                        return value?.ToString() + file;
                    }

                    return string.Empty;
                }
                return string.Empty;
            }
            catch (NullReferenceException)  // registry key not present - treat as "not found"
            {
                return string.Empty;
            }
            catch (Exception e)
            {
                // Any other failure is logged by message only and also yields an empty string.
                Logger.ExceptionMSG(e.Message);
            }

            return string.Empty;
        }
        /// <summary>
        /// The three wrappers differ only in the file name appended to the same InstallPath.
        /// </summary>
        public static string GetReplicationConfig64()
        {
            return GetReplicationConfig(@"x64\aahReplication.exe.config");
        }
        public static string GetReplicationConfig32()
        {
            return GetReplicationConfig(@"aahReplication.exe.config");
        }
        public static string GetReplicationConfig2014()
        {
            return GetReplicationConfig(@"aahReplicationSvc.exe.config");
        }
        /// <summary>
        /// Reads LaunchTarget under plain SOFTWARE, not strBasePath, and swaps its file name for
        /// aahIDAS.exe.config: 'D:\Pub\bin\app.exe' gives 'D:\Pub\bin\aahIDAS.exe.config'.
        /// </summary>
        public static string GetPublisherConfig()
        {
            try
            {
                var value =Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ElleLix\HistorianPublisher\Setup", "LaunchTarget", "");

                // Registry.GetValue gives null only when the key is missing; a missing value
                // returns the default empty string, which passes this check.
                if (value != null)
                {
                    return Path.GetDirectoryName(value.ToString()) + @"\aahIDAS.exe.config";
                }

                return string.Empty;
            }
            catch (Exception e)
            {
                Logger.ExceptionMSG(e.Message);
                return string.Empty;
            }
        }
        /// <summary>
        /// Returns true only when the file holds a defaultProxy section, copying its enabled,
        /// usesystemdefault and proxyaddress attributes into ProxyConfig. Any attribute the file
        /// lacks leaves ProxyConfig's current value alone.
        /// </summary>
        public static bool GetAppConfiguration(string exeFile, string label)
        {
            try
            {
                var file = new ExeConfigurationFileMap { ExeConfigFilename = exeFile };

                var config = ConfigurationManager.OpenMappedExeConfiguration(file, ConfigurationUserLevel.None);

                // OpenMappedExeConfiguration still returns a configuration when the file does not
                // exist, so HasFile is what detects a missing file.
                if (!config.HasFile)
                {
                    Logger.Info(label + " Not specified.");
                    return false;
                }

                try
                {
                    // system.net is a section group, which GetSection does not give: read its
                    // defaultProxy section, which is there (empty) even when the file has none.
                    var configNetSection = config.GetSection("system.net/defaultProxy");

                    // IsPresent is true only when the section is written in this file, not when it
                    // merely exists empty.
                    if (configNetSection != null && configNetSection.ElementInformation.IsPresent)
                    {
                        var sectionXml = configNetSection.SectionInformation.GetRawXml();

                        var sectionXmlDoc = new ConfigXmlDocument();
                        // The section's raw XML is parsed on its own, so //defaultProxy finds its
                        // root element, and attributes are then read by exact, case-sensitive
                        // name.
                        sectionXmlDoc.LoadXml(sectionXml);

                        var defaultProxyNodes = sectionXmlDoc.SelectNodes("//defaultProxy");

                        if (defaultProxyNodes != null)
                        {
                            foreach (XmlNode defaultProxyNode in defaultProxyNodes)
                            {
                                if (defaultProxyNode.Attributes != null)
                                {
                                    var defaultProxyAttribute = defaultProxyNode.Attributes["enabled"];
                                    if (defaultProxyAttribute != null)
                                    {
                                        // Convert.ToBoolean accepts 'true' or 'false' in any case;
                                        // other text throws FormatException, which the outer catch
                                        // handles by logging and returning false, after which
                                        // ProxyConfig.ToString resets the defaults.
                                        ProxyConfig.enabled = Convert.ToBoolean(defaultProxyAttribute.Value);
                                    }

                                    if (defaultProxyNode.HasChildNodes)
                                    {
                                        // Only the first proxy child element is read.
                                        var defaultProxyChildNode = defaultProxyNode.SelectSingleNode("proxy");
                                        if (defaultProxyChildNode != null && defaultProxyChildNode.Attributes != null)
                                        {
                                            XmlAttribute usesystemdefaultAttribute =
                                                defaultProxyChildNode.Attributes["usesystemdefault"];
                                            if (usesystemdefaultAttribute != null)
                                            {
                                                ProxyConfig.useSysProxy = Convert.ToBoolean(usesystemdefaultAttribute.Value);
                                            }

                                            // The proxyaddress attribute is read only when
                                            // usesystemdefault is false, as given in this file or
                                            // by default.
                                            if (ProxyConfig.useSysProxy == false)
                                            {
                                                var proxyAddressAttribute = defaultProxyChildNode.Attributes["proxyaddress"];
                                                if (proxyAddressAttribute != null)
                                                {
                                                    ProxyConfig.proxyAddress = proxyAddressAttribute.Value;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // True even when no attribute was found, so the caller builds its text
                        // from whatever ProxyConfig holds, defaults included.
                        return true;
                    }

                    Logger.Info(label + " Not specified.");
                }
                catch (ConfigurationErrorsException e)
                {
                    // Errors from reading the section are logged under the label and give false.
                    Logger.ExceptionMSG(label + " Exception: " + e.Message);
                }
                return false;
            }
            catch (Exception e)
            {
                Logger.Error(label + " File " + exeFile + " not found.");
                Logger.ExceptionMSG(label + " Exception: " + e.Message);
            }

            return false;
        }
    }
#pragma warning restore CA1416
}
