/*
 * Gathers facts about the local Windows machine for the diagnostics log: domain membership, OS
 * release, user and host names, and the proxy settings in the current user's and the machine's
 * registry. It also reads the .NET strong-cryptography registry flags and builds a per-adapter
 * report of addresses and gateways. Every method is static and keeps no state, reading the
 * registry, WMI, DNS or the network stack again on each call. Some methods catch their own
 * exceptions, log them through Logger and return a fallback string, while others let exceptions
 * reach the caller. GetNetAdapters calls Checkdestination once per gateway and blocks until each
 * PowerShell run ends.
 */
namespace Melnovo.Diagnostics
{
#pragma warning disable CA1416
    using CliWrap;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Management;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Security.Principal;
    using System.Threading.Tasks;

    using Microsoft.Win32;

    public static class PublisherDiagnostics
    {
        /// <summary>
        /// Asks WMI for the Win32_ComputerSystem instance keyed by this machine's name and reads
        /// its PartOfDomain property; a null property gives false, while a WMI failure throws to
        /// the caller.
        /// </summary>
        public static bool IsDomainMember()
        {
            using (var mo = new ManagementObject(string.Format("Win32_ComputerSystem.Name='{0}'", Environment.MachineName)))
            {
                mo.Get();
                var partofdomain = mo["PartOfDomain"];
                return partofdomain != null && (bool)partofdomain;
            }


        }
        /// <summary>
        /// Reports only whether some network interface is up and is not a loopback or tunnel
        /// interface; no outside host is contacted, so a machine on an isolated LAN still reads as
        /// connected.
        /// </summary>
        public static string IsConnectedToInternet()
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                return "Connected to Internet";
            }

            return "Not connected to Internet";
        }
        /// <summary>
        /// Builds one line from the Windows NT CurrentVersion registry key and the
        /// PROCESSOR_ARCHITECTURE environment variable; values 'X', 'AMD64', 'R' and 'B' give 'X
        /// (AMD64) Release ID-R BuildNo-(B)'.
        /// </summary>
        public static string GetOsInfo()
        {
            try
            {
                using var currentVersion = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                // GetValue returns null for a missing value, so ToString on it throws; that, and a
                // missing key leaving currentVersion null, both land in the catch and give the
                // fixed fallback text.
                var osName = currentVersion.GetValue("ProductName").ToString();
                var rid = currentVersion.GetValue("ReleaseId").ToString();
                var buildNo = currentVersion.GetValue("CurrentBuildNumber").ToString();
                // A missing environment variable is null, and concatenation turns it into nothing,
                // giving ' () ' in the result.
                var arch = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
                osName = string.IsNullOrEmpty(osName) ? string.Empty : osName;
                rid = string.IsNullOrEmpty(rid) ? string.Empty : rid;
                buildNo = string.IsNullOrEmpty(buildNo) ? string.Empty : buildNo;

                return osName + " (" + arch + ") " + "Release ID-" + rid + " BuildNo-(" + buildNo + ")";
            }
            catch (Exception e)
            {
                Logger.ExceptionMSG("GetOsInfo: Exception-" + e.Message);
                return "Unable to Retrieve OS Information";
            }
        }
        public static string GetDomain()
        {
            return IPGlobalProperties.GetIPGlobalProperties().DomainName;
        }
        /// <summary>
        /// Joins host name and domain without checking the domain, so an empty domain gives a name
        /// ending in a bare dot, such as 'pc01.'.
        /// </summary>
        public static string GetFQDN()
        {
            return IPGlobalProperties.GetIPGlobalProperties().HostName + "." + GetDomain();
        }
        public static string GetProxyServer()
        {
            try
            {
                // A missing ProxyEnable value throws here and returns an empty string, not "Not
                // specified"; the caller treats both as no proxy.
                using var internetSettings = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings");
                if (internetSettings.GetValue("ProxyEnable").ToString() != "0")
                {
                    var value = internetSettings.GetValue("ProxyServer");
                    if (value != null)
                    {
                        if (value.ToString().Contains("http"))
                        {
                            return value.ToString();
                        }

                        return "http://" + value.ToString();
                    }

                    // An enabled proxy with no ProxyServer value reports the same text as a
                    // disabled one.
                    return "Not specified";
                }

                return "Not specified";
            }
            catch (Exception e)
            {
                Logger.ExceptionMSG("GetProxyServer- Exception:" + e.Message);
                return string.Empty;
            }
        }
        public static string GetSystemProxyServer()
        {
            try
            {
                using var connections = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings\Connections");
                // The cast expects a binary value; another type throws InvalidCastException, and a
                // missing Connections key leaves connections null; both end in the catch and give
                // 'Not specified'.
                var key = (byte[])connections.GetValue("WinHttpSettings");
                if (key != null)
                {
                    if (key.Length > 12)
                    {
                        // The byte at offset 12 is read as a character count, and that many bytes
                        // from offset 16 become the text; a count of 9 copies bytes 16 through 24.
                        int noOfChar = key[12];

                        if (noOfChar > 0)
                        {
                            // The range end is exclusive, so 16 + noOfChar is one past the last
                            // byte copied; a buffer shorter than that throws and the catch reports
                            // 'Not specified'.
                            var httpSettingString = key[16..(16 + noOfChar)];
                            var ans = "http://";
                            foreach (var temp in httpSettingString)
                            {
                                // Each byte is cast straight to a char, so every single byte
                                // becomes one character of the result.
                                ans += ((char)temp).ToString();
                            }

                            return ans;
                        }
                    }
                }

                return "Not specified";
            }
            catch (Exception e)
            {
                Logger.ExceptionMSG("GetSystemProxyServer: Exception-" + e.Message);
                return "Not specified";
            }
        }
        public static string GetNetworkUserName()
        {
            return WindowsIdentity.GetCurrent().Name;
        }
        /// <summary>
        /// Resolves this host's own name through DNS and returns the first IPv4 address in the
        /// order DNS lists them; an empty string means none was listed, and a resolver failure
        /// throws to the caller.
        /// </summary>
        public static string GetLocalIPAddressV4()
        {
            // Get the host's IP address based on IPV4
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                // if the IP is an IPV4 IP, we'll return this one.
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }

            return string.Empty;
        }
        /// <summary>
        /// Same lookup as the IPv4 version but keeps the first IPv6 address, with no filtering by
        /// scope.
        /// </summary>
        public static string GetLocalIPAddressV6()
        {
            // Get the host's IP address based on IPV6
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                // if the IP is an IPV6 IP, we'll return this one.
                if (ip.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    return ip.ToString();
                }
            }

            return string.Empty;
        }
        /// <summary>
        /// Returns a flat list of report lines with one block per interface, each opened by a
        /// dashed line. A block holds the index, description, type and status, then address, mask
        /// and origin for each IPv4 unicast address, then each gateway and the route destination
        /// found for it.
        /// </summary>
        public static List<string> GetNetAdapters()
        {
            var GatewayIP = string.Empty;
            var ListItem = new List<string>();
            // Holds the interface index later passed to Checkdestination; IPv4 supplies it when
            // supported, and IPv6 only when IPv4 is not.
            int id = 0;
            foreach (var CurrentInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                var ipProperties = CurrentInterface.GetIPProperties();
                ListItem.Add("------------------------------------------------");
                var ipv4Supported = CurrentInterface.Supports(NetworkInterfaceComponent.IPv4);
                var ipv6Supported = CurrentInterface.Supports(NetworkInterfaceComponent.IPv6);

                if (ipv4Supported)
                {
                    var ipProperties4 = ipProperties.GetIPv4Properties();
                    if (ipProperties4 == null)
                    {
                        ListItem.Add("No IPv4 information is available for this interface.");
                    }
                    else
                    {
                        ListItem.Add(string.Format("Id: {0}", ipProperties4.Index));
                        id = ipProperties4.Index;
                    }
                }

                // An interface with both protocols already took its index from IPv4, so IPv6 is
                // consulted only on IPv6-only interfaces.
                if (!ipv4Supported)
                {
                    if (ipv6Supported)
                    {
                        var ipProperties6 = ipProperties.GetIPv6Properties();
                        if (ipProperties6 == null)
                        {
                            ListItem.Add("No IPv6 information is available for this interface.");
                        }
                        else
                        {
                            ListItem.Add(string.Format("Inteface Index: {0}", ipProperties6.Index));
                            id = ipProperties6.Index;
                        }
                    }
                }

                ListItem.Add("Interface: " + CurrentInterface.Description);
                ListItem.Add(string.Format("Type: {0}", CurrentInterface.NetworkInterfaceType));
                ListItem.Add(string.Format("Operational Status: {0}", CurrentInterface.OperationalStatus));

                var bytes = CurrentInterface.GetPhysicalAddress().GetAddressBytes();

                var mac = "";
                for (var i = 0; i < bytes.Length; i++)
                {
                    mac += bytes[i].ToString("X2");
                    if (i != bytes.Length - 1)
                    {
                        mac += "-";
                    }
                }

                var properties = CurrentInterface.GetIPProperties();
                var dnsAddresses = properties.DnsAddresses.ToList();
                foreach (var ip in CurrentInterface.GetIPProperties().UnicastAddresses)
                {
                    // Only IPv4 unicast addresses are listed, and each one writes its own mask and
                    // origin lines.
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        ListItem.Add("IPAddress:" + ip.Address.ToString());
                        ListItem.Add("Subnet Mask:" + ip.IPv4Mask.ToString());
                        string source;
                        try
                        {
                            source = ip.PrefixOrigin.ToString();
                        }
                        catch (NotImplementedException)
                        {
                            // Mono on Linux does not tell where an address came from.
                            source = "Not available";
                        }

                        ListItem.Add("Source:" + source);
                    }
                }

                // A null result means the PowerShell run failed and adds no Destination line,
                // while an empty string still adds 'Destination: ' with nothing after it.
                foreach (var gateway in properties.GatewayAddresses.ToList())
                {
                    ListItem.Add(string.Format("Gateway Address: {0}", gateway.Address));
                    GatewayIP = gateway.Address.ToString();

                    var task = PublisherDiagnostics.Checkdestination(GatewayIP, id);
                    // Wait blocks this synchronous method until the PowerShell process exits, so
                    // each gateway costs one process run.
                    task.Wait();
                    if (task.Result != null)
                    {
                        ListItem.Add("Destination: " + task.Result);
                    }
                }
            }

            return ListItem;
        }

        /// <summary>
        /// Runs Get-NetRoute for the next hop on the interface and returns the last destination
        /// prefix printed. It returns "" when nothing is printed and null on failure.
        /// </summary>
        public static async Task<string> Checkdestination(string gateway, int id)
        {
            try
            {
                List<string> Result = new();
                // Wraps the gateway in PowerShell single quotes with embedded quotes doubled, so
                // a'b becomes 'a''b' and stays one string literal; null becomes ''.
                var newgateway = "'" + (gateway ?? string.Empty).Replace("'", "''") + "'";
                string Output = "";
                var arg = "Get-NetRoute -InterfaceIndex " + id + " -Nexthop " + newgateway + " | Select-Object -ExpandProperty DestinationPrefix";

                // The whole command goes to powershell as one argument, and each printed
                // DestinationPrefix arrives as one line in Result. CommandResultValidation.None
                // keeps a non-zero exit code from throwing.
                await Cli.Wrap("powershell")
                    .WithArguments(
                        new[]
                        {
                            arg
                        })
                    .WithStandardOutputPipe(PipeTarget.ToDelegate(Result.Add)).WithValidation(CommandResultValidation.None)
                    .ExecuteAsync();

                if (Result.Count > 0)
                {
                    // A blank last line falls through to the last line that is not blank.
                    if (Result[^1].Trim().Length != 0)
                    {
                        Output = Result[^1];
                    }
                    else
                    {
                        for (int i = Result.Count - 1; i >= 0; i--)
                        {
                            if (Result[i].Trim().Length != 0)
                            {
                                Output = Result[i];
                                break;
                            }
                        }
                    }

                }

                return Output;
            }
            catch (Exception e)
            {
                // Any failure, such as powershell not starting, is logged and returned as null so
                // the caller leaves out the Destination line.
                Logger.ExceptionMSG("Checkdestination: Exception-" + e.Message);
                return null;
            }
        }
        /// <summary>
        /// BOTH's value 3 is ONLY32 plus ONLY64, but callers compare whole values rather than
        /// testing bits.
        /// </summary>
        public enum STRONG_CRYPTO
        {
            NONE = 0,
            ONLY32 = 1,
            ONLY64 = 2,
            BOTH = 3
        }

        public static STRONG_CRYPTO GetStrongCrypto()
        {
            string SubKeyNet4320Wow = @"\SOFTWARE\Wow6432Node\Microsoft\.NetFramework\v4.0.30319";
            string SubKeyNet4320 = @"\SOFTWARE\Microsoft\.NetFramework\v4.0.30319";

            // Registry.GetValue gives null for a missing key, which ?? 0 covers, and the default 0
            // for a missing value; a stored value that is not a DWORD fails the int cast and
            // throws to the caller.
            int wowKeyValue = (int)(Registry.GetValue("HKEY_LOCAL_MACHINE" + SubKeyNet4320Wow, "SchUseStrongCrypto", 0) ?? 0);
            int x64KeyValue = (int)(Registry.GetValue("HKEY_LOCAL_MACHINE" + SubKeyNet4320, "SchUseStrongCrypto", 0) ?? 0);

            // Only an exact 1 counts as set, so 64-bit 1 with 32-bit 0 gives ONLY64, and any other
            // number such as 2 is treated like 0.
            if (wowKeyValue == 1 && x64KeyValue == 1)
            {
                return PublisherDiagnostics.STRONG_CRYPTO.BOTH;
            }

            if (x64KeyValue == 1)
            {
                return PublisherDiagnostics.STRONG_CRYPTO.ONLY64;
            }
            else if (wowKeyValue == 1)
            {
                return PublisherDiagnostics.STRONG_CRYPTO.ONLY32;
            }
            else
            {
                return PublisherDiagnostics.STRONG_CRYPTO.NONE; // Unsupported
            }
        }
    }
#pragma warning restore CA1416 
}
