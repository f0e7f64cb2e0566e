namespace Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Microsoft.Win32;
    using Xunit;

    /// <summary>Runs out/MelnovoDiagnostics.exe as the README starts it on a seeded registry and seeded files.</summary>
    public class DiagnosticsRunTests
    {
        /// <summary>
        /// The program under test writes its log and reads its configurations under the
        /// machine-wide data folder, so the test seeds and cleans up there and not only in its own
        /// temp folder.
        /// </summary>
        private static readonly string ProgramData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        [Theory]
        [InlineData(1, null)]
        [InlineData(1, "http=127.0.0.1:1;https=127.0.0.1:{0}")]
        [InlineData(0, null)]
        [InlineData(null, null)]
        public void RunReportsEveryStepOnConsoleAndLog(int? proxyEnable, string userProxy)
        {
            // null: the user has no 'Internet Options' key at all, so the user proxy is empty.
            // A user proxy given per protocol is tested without a system proxy, so the run takes it.
            var withProxy = proxyEnable == 1;
            var folder = TestSupport.NewFolder();
            var logFolder = Path.Combine(ProgramData, "ElleLix", "InsightPublisherDiagnostics");
            var idasFolder = Path.Combine(ProgramData, "ElleLix", "Historian", "IDAS", "Configurations");
            var dmzFolder = Path.Combine(ProgramData, "ElleLix", "Historian", "DMZ", "Configuration");
            // Only folders missing before the run are kept, parents listed before children, so
            // cleanup removes just what this test made.
            var createdFolders = new[] { Path.Combine(ProgramData, "ElleLix"), logFolder, Path.Combine(ProgramData, "ElleLix", "Historian"), Path.GetDirectoryName(idasFolder), idasFolder, Path.GetDirectoryName(dmzFolder), dmzFolder }
                .Where(d => !Directory.Exists(d)).ToList();
            var dmzFile = Path.Combine(dmzFolder, "Config.json");
            // Any Config.json already on the machine is kept here so the finally block writes it
            // back instead of deleting it.
            var oldDmz = File.Exists(dmzFile) ? File.ReadAllText(dmzFile) : null;
            // A GUID-named file cannot clash with a configuration already in the folder and is
            // deleted by name afterwards.
            var idasFile = Path.Combine(idasFolder, "tests-melnovo-" + Guid.NewGuid().ToString("N") + ".xml");
            // Logs present before the run are excluded, so Single() below sees only this run's
            // log. A second new log makes it throw.
            var oldLogs = Directory.Exists(logFolder) ? Directory.GetFiles(logFolder) : new string[0];

            // The trailing "/" lets the file paths below be built by concatenation. The same
            // string is seeded as InstallPath.
            var historian = Directory.CreateDirectory(Path.Combine(folder, "Historian")).FullName + "/";
            Directory.CreateDirectory(historian + "x64");
            var publisher = Directory.CreateDirectory(Path.Combine(folder, "Publisher")).FullName;
            var dmz = Directory.CreateDirectory(Path.Combine(folder, "DMZ")).FullName;
            // A library DLL is copied under each program name only to get a file with a version
            // resource. The expected versions are read back from the copies, so any DLL with a
            // file version will do.
            File.Copy(Path.Combine(TestSupport.Out, "Newtonsoft.Json.dll"), historian + "aahCfgSvc.exe");
            File.Copy(Path.Combine(TestSupport.Out, "CliWrap.dll"), Path.Combine(publisher, "aahPublisher.exe"));
            File.Copy(Path.Combine(TestSupport.Out, "Melnovo.dll"), Path.Combine(dmz, "SecureLink.exe"));
            File.WriteAllText(historian + "x64/aahReplication.exe.config", ProxyFile("true", "false", "http://proxy64.test:8080"));
            File.WriteAllText(historian + "aahReplication.exe.config", ProxyFile(null, "false", "http://proxy32.test:8081"));
            // A config with no system.net section is reported as "Not specified." below.
            File.WriteAllText(historian + "aahReplicationSvc.exe.config", "<?xml version=\"1.0\"?><configuration><appSettings /></configuration>");
            File.WriteAllText(Path.Combine(publisher, "aahIDAS.exe.config"), ProxyFile("true", "false", "http://publisher.test:3128"));
            Directory.CreateDirectory(idasFolder);
            Directory.CreateDirectory(dmzFolder);
            File.WriteAllText(idasFile, "<IdasConfiguration details=\"Server=hist.test\"><Node /></IdasConfiguration>");
            // An empty Server Address is reported as "(all addresses)".
            File.WriteAllText(dmzFile, "{\"Server\":{\"Address\":\"\",\"Port\":8443},\"UpstreamProxy\":{\"Address\":\"upstream.test\",\"Port\":3128}}");

            var blob = new byte[] { 0x18, 0, 0, 0, 1, 0, 0, 0, 3, 0, 0, 0, 14, 0, 0, 0 }.Concat(Encoding.ASCII.GetBytes("127.0.0.1:3128")).Concat(new byte[4]).ToArray();
            // Every request gets 403, so the HTTPS CONNECT through this proxy fails while the
            // plain TCP reach to its port succeeds.
            using (var proxy = new LoopbackServer("403 Forbidden"))
            using (var seed = new RegistrySeed()
                .Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", "Test Server 2019")
                .Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId", "1809")
                .Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuildNumber", "17763")
                .Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\.NetFramework\v4.0.30319", "SchUseStrongCrypto", 1, RegistryValueKind.DWord)
                .Set(Registry.LocalMachine, @"SOFTWARE\Wow6432Node\Microsoft\.NetFramework\v4.0.30319", "SchUseStrongCrypto", 1, RegistryValueKind.DWord)
                .Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings\Connections", "WinHttpSettings", blob, RegistryValueKind.Binary)
                .Set(Registry.LocalMachine, @"SOFTWARE\Wow6432Node\ElleLix\Historian\Setup", "InstallPath", historian)
                .Set(Registry.LocalMachine, @"SOFTWARE\ElleLix\HistorianPublisher\Setup", "LaunchTarget", Path.Combine(publisher, "aahPublisher.exe"))
                .Set(Registry.LocalMachine, @"SOFTWARE\ElleLix\SecureLink\Setup", "LaunchTarget", Path.Combine(dmz, "SecureLink.exe")))
            {
                // With null, no user 'Internet Options' values are seeded at all.
                if (proxyEnable != null)
                {
                    seed.Set(Registry.CurrentUser, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings", "ProxyEnable", proxyEnable, RegistryValueKind.DWord)
                        .Set(Registry.CurrentUser, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings", "ProxyServer", string.Format(userProxy ?? "127.0.0.1:{0}", proxy.Port));
                }

                try
                {
                    // The environment offers the loopback proxy only when the user proxy is a
                    // single host:port. Otherwise it is empty. Both spellings are set so neither a
                    // lower-case nor an upper-case lookup picks up a value from the machine.
                    var http = withProxy && userProxy == null ? "http://127.0.0.1:" + proxy.Port : string.Empty;
                    var (code, output) = TestSupport.Run("MelnovoDiagnostics.exe", environment: new Dictionary<string, string> { ["http_proxy"] = http, ["HTTP_PROXY"] = http });
                    var log = File.ReadAllText(Directory.GetFiles(logFolder).Except(oldLogs).Single());

                    Assert.Equal(0, code);
                    Assert.Matches("Domain Member|Workgroup Machine", output);
                    Assert.Contains("OS Architecture: Test Server 2019 (", output);
                    Assert.Contains("Release ID-1809 BuildNo-(17763)", output);
                    Assert.Contains(".NET Require Strong Cryptography:  Yes (default to TLS 1.2) 32-bit and 64-bit", output);
                    Assert.Contains("The user's 'Internet Options' proxy is :" + (withProxy ? " " + string.Format(userProxy ?? "http://127.0.0.1:{0}", proxy.Port) : proxyEnable == 0 ? " Not specified" : Environment.NewLine), output);
                    Assert.Contains("The system WinHTTP proxy is : http://127.0.0.1:3128", output);
                    // Splitting on '\n' and trimming '\r' lets the line matches work with either
                    // line ending.
                    var lines = output.Split('\n').Select(l => l.TrimEnd('\r')).ToList();
                    Assert.Contains("Interface: lo", lines);
                    // Every "Gateway Address" line must be followed directly by its "Destination"
                    // line.
                    Assert.All(lines.Select((l, i) => (l, i)).Where(x => x.l.StartsWith("Gateway Address: ")), x => Assert.Matches(@"^Destination: \S+", lines[x.i + 1]));
                    Assert.Contains("Historian Version: " + FileVersionInfo.GetVersionInfo(historian + "aahCfgSvc.exe").FileVersion + "  ", output);
                    Assert.Contains("Publisher Version: " + FileVersionInfo.GetVersionInfo(Path.Combine(publisher, "aahPublisher.exe")).FileVersion + "  ", output);
                    Assert.Contains("DMZ Secure Link is listening on (all addresses), Port:8443 and forwarding to upstream.test:3128", output);
                    Assert.Contains("DMZ Secure Link Version: " + FileVersionInfo.GetVersionInfo(Path.Combine(dmz, "SecureLink.exe")).FileVersion + "  ", output);
                    Assert.Contains("Replication (64-bit) file proxy: enabled as http://proxy64.test:8080", output);
                    // The 32-bit file leaves 'enabled' out: it is off, whatever the 64-bit file set.
                    Assert.Contains("Replication (32-bit) file proxy:disabled, but set to http://proxy32.test:8081", output);
                    Assert.Contains("Replication (2014 R2 SP1) file proxy: Not specified.", output);
                    Assert.Contains("Publisher Configuration proxies:enabled as http://publisher.test:3128", output);
                    Assert.Contains(Path.GetFileName(idasFile) + "  Connection: Exists", output);
                    // This error is checked in the log only, not on the console.
                    Assert.Contains("Replication Servers proxies: Error connecting to local Historian to get Replication Servers", log);
                    // With the per-protocol string, the https entry (the loopback port) is the one
                    // tested, not the http entry on port 1.
                    if (withProxy)
                    {
                        Assert.Contains($"Testing connectivity to 'cloud.insight.example' via proxy 'http://127.0.0.1:{proxy.Port}'", output);
                        Assert.Contains("Proxy is on the local network for '127.0.0.1' using interface '#", output);
                        Assert.Contains($"Successfully reached 'Proxy' at '127.0.0.1' on port '{proxy.Port}'", output);
                        Assert.Contains("Failed HTTPS connection to 'cloud.insight.example' via proxy at 'http://127.0.0.1:" + proxy.Port + "'", output);
                        // The recorded first line shows the run really tunnelled through the
                        // loopback proxy.
                        Assert.Contains("CONNECT cloud.insight.example:443 HTTP/1.1", proxy.Requests);
                    }
                    else
                    {
                        // Without a proxy, each step still reports, against an empty address.
                        Assert.Contains("Route details for 'Proxy' are not available", output);
                        Assert.Contains("Failed to open TCP connection to proxy at ''", output);
                        Assert.Contains("Failed 'ping' to proxy at ''", output);
                    }

                    Assert.Contains("Tests completed at", output);
                    Assert.Contains("Tests completed at", log);
                }
                finally
                {
                    foreach (var file in Directory.GetFiles(logFolder).Except(oldLogs))
                    {
                        File.Delete(file);
                    }

                    File.Delete(idasFile);
                    if (oldDmz == null)
                    {
                        File.Delete(dmzFile);
                    }
                    else
                    {
                        File.WriteAllText(dmzFile, oldDmz);
                    }

                    // Reversed, so children are deleted before parents. Only empty folders go, so
                    // anything else put there stays.
                    foreach (var created in createdFolders.AsEnumerable().Reverse())
                    {
                        if (Directory.Exists(created) && !Directory.EnumerateFileSystemEntries(created).Any())
                        {
                            Directory.Delete(created);
                        }
                    }

                    Directory.Delete(folder, true);
                }
            }
        }

        /// <summary>
        /// With enabled null the attribute is left out entirely.
        /// </summary>
        private static string ProxyFile(string enabled, string useSystemDefault, string address) =>
            $"<?xml version=\"1.0\"?><configuration><system.net><defaultProxy{(enabled == null ? string.Empty : $" enabled=\"{enabled}\"")}><proxy usesystemdefault=\"{useSystemDefault}\" proxyaddress=\"{address}\" /></defaultProxy></system.net></configuration>";
    }
}
