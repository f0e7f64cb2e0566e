namespace Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using Melnovo.Diagnostics;
    using Microsoft.Win32;
    using Xunit;

    /// <summary>Closes the log the library opens in this test process and removes it.</summary>
    public sealed class LibraryLog : IDisposable
    {
        /// <summary>
        /// Files present before the tests are recorded, so Dispose deletes only files the tests
        /// added.
        /// </summary>
        private static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ElleLix", "InsightPublisherDiagnostics");
        private readonly bool existed = Directory.Exists(Folder);
        private readonly string[] before = Directory.Exists(Folder) ? Directory.GetFiles(Folder) : new string[0];

        public LibraryLog()
        {
            Logger.logToConsole = false;
        }

        public void Dispose()
        {
            // The log is closed first, because a file the library still holds open could not be
            // deleted.
            Logger.closelog();
            if (Directory.Exists(Folder))
            {
                Directory.GetFiles(Folder).Except(this.before).ToList().ForEach(File.Delete);
                // The folder is removed only if the tests created it and it is now empty.
                if (!this.existed && !Directory.EnumerateFileSystemEntries(Folder).Any())
                {
                    Directory.Delete(Folder);
                }
            }
        }
    }

    /// <summary>The rules the diagnostics run rests on, called in this process.</summary>
    public class DiagnosticsRuleTests : IClassFixture<LibraryLog>
    {
        [Theory]
        [InlineData("127.0.0.1:3128", 0, "http://127.0.0.1:3128")]
        [InlineData("127.0.0.1:3128", 10, "Not specified")]
        public void SystemProxyIsReadFromTheWinHttpSettingsBlob(string proxy, int cut, string expected)
        {
            var text = Encoding.ASCII.GetBytes(proxy);
            var blob = new byte[] { 0x18, 0, 0, 0, 1, 0, 0, 0, 3, 0, 0, 0, (byte)text.Length, 0, 0, 0 }.Concat(text).Concat(new byte[4]).ToArray();
            // The trailing four bytes are always dropped. A cut of 10 keeps 20 bytes, only 4 of
            // the text, so the stated length 14 overruns the blob and the reader must answer "Not
            // specified".
            using (new RegistrySeed().Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings\Connections", "WinHttpSettings", blob.Take(blob.Length - 4 - cut).ToArray(), RegistryValueKind.Binary))
            {
                Assert.Equal(expected, PublisherDiagnostics.GetSystemProxyServer());
            }
        }

        [Theory]
        [InlineData("<defaultProxy enabled=\"true\"><proxy usesystemdefault=\"false\" proxyaddress=\"http://p.test:8080\" /></defaultProxy>", true, "enabled as http://p.test:8080")]
        [InlineData("<defaultProxy enabled=\"false\"><proxy usesystemdefault=\"true\" proxyaddress=\"http://p.test:8080\" /></defaultProxy>", true, "disabled, but set to the default system proxy {system}")]
        [InlineData(null, false, "")]
        public void ProxyConfigDescribesTheDefaultProxyOfAConfigFile(string defaultProxy, bool found, string expected)
        {
            var file = Path.Combine(TestSupport.NewFolder(), "aahIDAS.exe.config");
            if (defaultProxy != null)
            {
                File.WriteAllText(file, "<?xml version=\"1.0\"?><configuration><system.net>" + defaultProxy + "</system.net></configuration>");
            }

            try
            {
                Assert.Equal(found, XmlConfig.GetAppConfiguration(file, "label"));
                // When disabled with usesystemdefault, the description embeds the machine's
                // current system proxy, so the expected text is built at run time.
                Assert.Equal(expected.Replace("{system}", SystemProxy.GetProxy()), ProxyConfig.ToString(file, "label"));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(file), true);
            }
        }

        /// <summary>
        /// The first value sits in the 32-bit (Wow6432Node) view, the second in the 64-bit view.
        /// </summary>
        [Theory]
        [InlineData(0, 0, PublisherDiagnostics.STRONG_CRYPTO.NONE)]
        [InlineData(1, 0, PublisherDiagnostics.STRONG_CRYPTO.ONLY32)]
        [InlineData(0, 1, PublisherDiagnostics.STRONG_CRYPTO.ONLY64)]
        [InlineData(1, 1, PublisherDiagnostics.STRONG_CRYPTO.BOTH)]
        public void StrongCryptoTellsWhichRegistryViewsEnableIt(int wow, int x64, PublisherDiagnostics.STRONG_CRYPTO expected)
        {
            using (new RegistrySeed()
                .Set(Registry.LocalMachine, @"SOFTWARE\Wow6432Node\Microsoft\.NetFramework\v4.0.30319", "SchUseStrongCrypto", wow, RegistryValueKind.DWord)
                .Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\.NetFramework\v4.0.30319", "SchUseStrongCrypto", x64, RegistryValueKind.DWord))
            {
                Assert.Equal(expected, PublisherDiagnostics.GetStrongCrypto());
            }
        }

        [Theory]
        [InlineData("{\"Data\":{\"URLs\":[{\"URL\":\"https://a.test/x\",\"Location\":\"EU\",\"AccessMandatory\":true},{\"URL\":\"https://b.test/\",\"Location\":\"US\",\"AccessMandatory\":false}]}}", "https://a.test/x https://b.test/")]
        [InlineData("{\"Data\":{\"URLs\":[{\"URL\":\"https://a.test/x\",\"AccessMandatory\":true}]}}", null)]
        public void UrlListReadsTheUrlsOfTheServiceAnswer(string body, string expected)
        {
            using (var server = new LoopbackServer("200 OK", body))
            {
                var urls = Network.UrlList($"http://127.0.0.1:{server.Port}/apis/wwocorefunctions/api/OnlineConfigPush?config=publisher", null);
                Assert.Equal(expected, urls == null ? null : string.Join(" ", urls));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CheckPortTellsWhetherATcpConnectionIsMade(bool listening)
        {
            // Port 0 lets the system pick a free port. Stopping the listener before the check
            // leaves that port refusing connections.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            if (!listening)
            {
                listener.Stop();
            }

            try
            {
                Assert.Equal(listening, Network.CheckPort("Proxy", "127.0.0.1", port));
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
