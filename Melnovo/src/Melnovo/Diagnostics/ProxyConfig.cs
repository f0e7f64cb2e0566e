namespace Melnovo.Diagnostics
{
    /// <summary>
    /// Shared static state filled in by XmlConfig.GetAppConfiguration and read back by ToString.
    /// Parsing two files in a row is not thread-safe.
    /// </summary>
    public static class ProxyConfig
    {
        public static bool enabled { get; set; }
        public static bool useSysProxy { get; set; }
        public static string proxyAddress { get; set; }

        private static void ResetToDefaults()
        {
            enabled = false;
            useSysProxy = false;
            proxyAddress = string.Empty;
        }

        public static string ToString(string exeFile, string label)
        {
            var ProxyConfig = string.Empty;

            // Each file starts from the defaults, so an attribute missing from this file does not
            // keep an earlier file's value.
            ResetToDefaults();
            if (!XmlConfig.GetAppConfiguration(exeFile, label))
            {
                // failed to open or parse .config file, reset to known defaults
                ResetToDefaults();
            }
            else
            {
                // an internal proxy has been specified, assemble a string
                if (enabled)
                {
                    ProxyConfig = "enabled as";
                }
                else
                {
                    ProxyConfig = "disabled, but set to";
                }

                if (useSysProxy)
                {
                    ProxyConfig = ProxyConfig + " the default system proxy";
                    // Overwrites the stored address with the resolved system proxy, which is ""
                    // when the system has no proxy.
                    proxyAddress = SystemProxy.GetProxy();
                }

                ProxyConfig = ProxyConfig + " " + proxyAddress;
            }

            return ProxyConfig;
        }
    }
}
