/*
 * Runs the hosting configuration migrator executable against a startup file, win.ini, registry
 * proxy value and hosting entries the test sets up, then checks the hosting settings, the startup
 * file and the rewritten publisher configuration. A second test checks how MergeConfiguration
 * matches pipe names in a file of its own. The first test touches machine-wide state, so it saves
 * what it finds and restores it in finally.
 */
namespace Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml.Linq;
    using Hosting.Common.ConfigurationHelper;
    using Hosting.Common.Model;
    using Microsoft.Win32;
    using Xunit;

    public class HostingConfigMigratorTests
    {
        /// <summary>
        /// Registry key holding ProxyAddress, which SetProxy reads and changes.
        /// </summary>
        private const string Setup = @"SOFTWARE\ElleLix\HistorianPublisher\Setup";

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MovesPublisherToHostingSettingsAddsProxyAndFillsTypeAndSource(bool startupFileExists)
        {
            var folder = TestSupport.NewFolder();
            // A fresh id keeps file names, pipe names and the application folder unique to this
            // run.
            var id = Guid.NewGuid().ToString("N");
            var idas = Path.Combine(folder, "idatacfg_" + id + ".xml");
            var alarm = Path.Combine(folder, "alarmcfg_" + id + ".xml");
            var other = "other_" + id;
            // The spreadsheet configuration is named with the current user id, like the import's
            // derived output names.
            var book = Path.Combine(folder, "book_" + ElleLix.Historian.InTouchTagImport.ImportProcessOptions.GetCurrentUserID + ".xml");
            // The details attribute the migrator later extends with the proxy.
            File.WriteAllText(idas, "<idasConfiguration details=\"Server=hist\"><tags /></idasConfiguration>");
            Directory.CreateDirectory(Path.Combine(folder, "Galleto"));
            // win.ini is UTF-16 and has an ApplicationDirectory under [History] before the one
            // wanted; the wanted value has spaces around "=", and the expected source drops them.
            File.WriteAllText(Path.Combine(folder, "Galleto", "win.ini"), "[History]\r\nApplicationDirectory=no\r\n[InTouch]\r\nApplicationDirectory = C:\\InTouch\\App " + id + "\r\n", Encoding.Unicode);

            var startupFile = aahClientConfig.CAppManager.GetStartupConfigFilePath();
            // Saves the real startup file, if any, for finally to put back; it is then deleted so
            // the test controls whether one exists.
            var startupBefore = File.Exists(startupFile) ? File.ReadAllText(startupFile) : null;
            Directory.CreateDirectory(Path.GetDirectoryName(startupFile));
            File.Delete(startupFile);
            // Two nodes: a publisher node whose pipe name is the idas file, and an unrelated
            // program's node.
            var nodes = new XDocument(new XElement(
                "Nodes",
                new XElement("AppNode", new XAttribute("Path", @"C:\Program Files\ElleLix\HistorianPublisher\aahIDAS.exe"), new XAttribute("Argument", "-uef " + idas), new XAttribute("PipeName", idas)),
                new XElement("AppNode", new XAttribute("Path", @"C:\Program Files\ElleLix\Other\other.exe"), new XAttribute("Argument", "-x"), new XAttribute("PipeName", other))));
            if (startupFileExists)
            {
                nodes.Save(startupFile);
            }

            // Remembered so finally deletes the hosting file only if this test created it.
            var hostingExisted = File.Exists(ConfigurationHelper.ConfigurationFilePath);
            // Both entries are seeded with no application type or source; the migrator has to fill
            // them in.
            ConfigurationHelper.MergeConfiguration(new ApplicationConfig { Path = @"C:\x\aahIDAS.exe", Arguments = "-uef " + book, PipeName = book }, true);
            ConfigurationHelper.MergeConfiguration(new ApplicationConfig { Path = @"C:\x\aahAlarmPublisher.exe", Arguments = "-uef " + alarm, PipeName = alarm }, true);
            // The earlier value is kept for restoring in finally.
            var proxyBefore = SetProxy("proxy-" + id + ":8080");
            try
            {
                // XDG_DATA_HOME points the win.ini lookup at folder, whose Galleto subfolder holds
                // the file.
                var run = TestSupport.Run("HostingConfigMigrator.exe", environment: new Dictionary<string, string> { ["XDG_DATA_HOME"] = folder });

                Assert.True(run.ExitCode == 0, run.Output);
                var hosting = ConfigurationHelper.ApplicationConfig.Applications;
                // The alarm entry gets its type and, as its source, the folder named in win.ini.
                var filled = Assert.Single(hosting, a => a.PipeName == alarm);
                Assert.Equal(("InTouch Application", @"C:\InTouch\App " + id), (filled.ApplicationType, filled.PublishedFrom));
                var spreadsheet = Assert.Single(hosting, a => a.PipeName == book);
                // The spreadsheet source is rebuilt from the pipe name: book_ plus the user id and
                // .xml gives book.xlsx in the user's Personal folder.
                Assert.Equal(("Excel", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "book.xlsx")), (spreadsheet.ApplicationType, spreadsheet.PublishedFrom));
                if (!startupFileExists)
                {
                    // Without a startup file nothing is moved and no startup file is created.
                    Assert.DoesNotContain(hosting, a => a.PipeName == idas);
                    Assert.False(File.Exists(startupFile));
                    return;
                }

                // The publisher node moves into the hosting settings with the same file name under
                // a different install folder, its arguments unchanged and its type and source
                // filled in.
                var moved = Assert.Single(hosting, a => a.PipeName == idas);
                Assert.Equal(@"C:\Program Files\ElleLix\InSightPublisher\aahIDAS.exe", moved.Path);
                Assert.Equal("-uef " + idas, moved.Arguments);
                Assert.Equal("InTouch Application", moved.ApplicationType);
                Assert.Equal(@"C:\InTouch\App " + id, moved.PublishedFrom);
                // The unrelated node stays behind in the startup file, which now holds only it.
                Assert.DoesNotContain(hosting, a => a.PipeName == other);

                var pipes = XDocument.Load(startupFile).Root.Elements("AppNode").Select(n => (string)n.Attribute("PipeName"));
                Assert.Equal(new[] { other }, pipes);
                // The proxy is appended to the existing details after a semicolon.
                Assert.Equal("Server=hist;ProxyServer=proxy-" + id + ":8080", (string)XDocument.Load(idas).Root.Attribute("details"));
                // Null here means the migrator removed the registry value after copying it.
                Assert.Null(SetProxy(null));
            }
            finally
            {
                // With a null earlier value SetProxy deletes the value again.
                SetProxy(proxyBefore);
                // Drops the three test entries and keeps everything else.
                ConfigurationHelper.WriteConfiguration(new StartupConfig(ConfigurationHelper.ApplicationConfig.Applications
                    .Where(a => a.PipeName != idas && a.PipeName != alarm && a.PipeName != book).ToList().AsReadOnly()));
                if (!hostingExisted && ConfigurationHelper.ApplicationConfig.Applications.Count == 0)
                {
                    File.Delete(ConfigurationHelper.ConfigurationFilePath);
                }

                // Restores the startup file exactly as found, or removes the one the run left.
                if (startupBefore == null)
                {
                    File.Delete(startupFile);
                }
                else
                {
                    File.WriteAllText(startupFile, startupBefore);
                }

                Directory.Delete(folder, true);
            }
        }

        [Theory]
        [InlineData(true, "new")]
        [InlineData(false, "old")]
        public void MergeAddsNewPipeNamesAndReplacesTheSameOneOnlyWhenAsked(bool replaceExisting, string kept)
        {
            var folder = TestSupport.NewFolder();
            var file = Path.Combine(folder, "HostingSettings.xml");
            try
            {
                // Pipe names match ignoring case, so the third entry's c:\CFG\ONE.xml counts as
                // the first's C:\cfg\one.xml. With replacement its path replaces "old" and keeps
                // first place; without, the first entry stays and the new one is dropped.
                ConfigurationHelper.MergeConfiguration(new ApplicationConfig { Path = "old", PipeName = @"C:\cfg\one.xml" }, replaceExisting, file);
                ConfigurationHelper.MergeConfiguration(new ApplicationConfig { Path = "two", PipeName = @"C:\cfg\two.xml" }, replaceExisting, file);
                ConfigurationHelper.MergeConfiguration(new ApplicationConfig { Path = "new", PipeName = @"c:\CFG\ONE.xml" }, replaceExisting, file);

                var paths = XDocument.Load(file).Root.Elements("ApplicationConfig").Select(a => (string)a.Element("Path"));
                Assert.Equal(new[] { kept, "two" }, paths);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>Sets (or with null removes) the proxy address and gives the value it had.</summary>
        private static object SetProxy(object value)
        {
            // CreateSubKey opens the key or creates it, so a missing Setup key does not fail.
            using (var key = Registry.LocalMachine.CreateSubKey(Setup))
            {
                var before = key.GetValue("ProxyAddress");
                if (value == null)
                {
                    // With throwOnMissingValue false, removing an absent value does nothing.
                    key.DeleteValue("ProxyAddress", false);
                }
                else
                {
                    key.SetValue("ProxyAddress", value);
                }

                // before is null when no value existed, and passing that back deletes the value.
                return before;
            }
        }
    }
}
