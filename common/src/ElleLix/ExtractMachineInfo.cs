namespace ElleLix
{
    using System;
    using System.Linq;
    using System.Net.NetworkInformation;
    using Microsoft.Win32;

    /// <summary>
    /// The operating system's name and the machine's MAC address, as the statistics report them.
    /// </summary>
    public static class ExtractMachineInfo
    {
        /// <summary>
        /// The product name Windows records under SOFTWARE\Microsoft\Windows NT\CurrentVersion; where
        /// that is not kept (as under Mono), the version string of the running system.
        /// </summary>
        public static string GetOSName()
        {
            var productName = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", null);
            return productName?.ToString() ?? Environment.OSVersion.VersionString;
        }

        /// <summary>
        /// The physical address of the first network interface that is up and is not the loopback,
        /// as hex digits without separators; empty when there is none.
        /// </summary>
        public static string MacAddress => NetworkInterface.GetAllNetworkInterfaces()
            .Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .Select(nic => nic.GetPhysicalAddress().ToString())
            .FirstOrDefault(address => address.Length > 0) ?? string.Empty;
    }
}
