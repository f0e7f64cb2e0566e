/*
 * Tests the cyveNor statistics publishers and InTouch licensing against machine state that the
 * tests set up themselves. The constructor writes a three-line licence file at the path cyveNor
 * reads. Each test then seeds registry entries through Install. It either creates a publisher
 * through Statistics, which resolves an "assembly;type" string, or calls InTouchLicensing
 * directly. xUnit builds a fresh instance for each test, so the licence file is rewritten before
 * every test and Dispose removes it and every seeded key afterwards.
 */
namespace Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using cyveNor;
    using ElleLix;
    using ElleLix.CloudHistorian.Contract;
    using Microsoft.Win32;
    using Xunit;

    /// <summary>
    /// cyveNor loaded as the publisher loads it, with installer keys of this test's own product codes
    /// seeded under the two upgrade codes and a licence file of its own; all removed afterwards.
    /// </summary>
    public sealed class CyveNorTests : IDisposable
    {
        private const string InTouchUpgradeKey = @"SOFTWARE\Classes\Installer\UpgradeCodes\827F75F7A11B8D440B599B98ADF24D2F";
        private const string HistorianUpgradeKey = @"SOFTWARE\Classes\Installer\UpgradeCodes\3A5E43FEE069DBB48A257031A19BBBB7";
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        // Product codes of these tests, {C7E5A002-0002-4002-8002-0000000000x2}, packed and plain.
        private static readonly (string UpgradeKey, string Packed, string Code)[] Products =
        {
            (InTouchUpgradeKey, "200A5E7C200020040820000000000020", "{C7E5A002-0002-4002-8002-000000000002}"),
            (HistorianUpgradeKey, "200A5E7C200020040820000000000021", "{C7E5A002-0002-4002-8002-000000000012}"),
        };

        public CyveNorTests()
        {
            // CreateDirectory does nothing when the folder exists, and without it WriteAllLines
            // would fail on a machine that never had the folder.
            Directory.CreateDirectory(Path.GetDirectoryName(ExtractLicenseInfo.LicenseFilePath));
            // Each line holds product, major.minor, licence type and serial. An 11.x install
            // matches only the 11.1 line, and the 17.0 line exists to show it is ignored.
            File.WriteAllLines(ExtractLicenseInfo.LicenseFilePath, new[]
            {
                "InTouch,11.1,NodeLevel,12345",
                "InTouch,16.9,SiteLevel,16901",
                "InTouch,17.0,SiteLevel,17001",
            });
        }

        public void Dispose()
        {
            File.Delete(ExtractLicenseInfo.LicenseFilePath);
            var folder = Path.GetDirectoryName(ExtractLicenseInfo.LicenseFilePath);
            // The folder is removed only when the licence file was its last entry, so a folder
            // that already held other files is kept.
            if (!Directory.EnumerateFileSystemEntries(folder).Any())
            {
                Directory.Delete(folder);
            }

            foreach (var product in Products)
            {
                using (var upgrade = Registry.LocalMachine.OpenSubKey(product.UpgradeKey, true))
                {
                    // Passing false makes a missing value no error, so Dispose also works after
                    // tests that installed one product or none.
                    upgrade?.DeleteValue(product.Packed, false);
                }

                using (var upgrade = Registry.LocalMachine.OpenSubKey(product.UpgradeKey))
                {
                    // The upgrade key is reopened read-only and deleted only when it is empty, so
                    // values of other products under the same upgrade code survive.
                    if (upgrade != null && upgrade.ValueCount == 0 && upgrade.SubKeyCount == 0)
                    {
                        Registry.LocalMachine.DeleteSubKey(product.UpgradeKey);
                    }
                }

                // With false, an uninstall key that the test never created is skipped without an
                // exception.
                Registry.LocalMachine.DeleteSubKeyTree(UninstallKey + product.Code, false);
            }
        }

        [Fact]
        public void InTouchStatistics_ReportsProductLicenceAndMachine()
        {
            Install(0, "InTouch", "11.1.2");

            var statistics = Statistics("cyveNor;cyveNor.InTouchStatistics");

            // The key order must match as well, so this relies on the dictionary enumerating
            // entries in the order GetStatistics yields them.
            Assert.Equal(new[] { "Application", "Version", "Serial", "TimeZone", "OperatingSystem", "MacAddress" }, statistics.Keys);
            Assert.Equal("InTouch", statistics["Application"]);
            Assert.Equal("11.1.2", statistics["Version"]);
            Assert.Equal("12345", statistics["Serial"]);
            Assert.Equal(TimeZone.CurrentTimeZone.StandardName, statistics["TimeZone"]);
            Assert.False(string.IsNullOrEmpty(statistics["OperatingSystem"]));
            // The pattern accepts pairs of upper-case hex digits with no separators, and it also
            // accepts an empty string.
            Assert.Matches("^([0-9A-F]{2})*$", statistics["MacAddress"]);
        }

        [Fact]
        public void HistorianStatistics_ReportsHistorianProduct()
        {
            Install(1, "Historian", "20.1.000");

            var statistics = Statistics("cyveNor;cyveNor.HistorianStatistics");

            Assert.Equal("Historian", statistics["Application"]);
            Assert.Equal("20.1.000", statistics["Version"]);
            Assert.Equal("00000", statistics["Serial"]);
        }

        [Theory]
        [InlineData(null, "00000")]
        [InlineData("11.1.2", "12345")]
        public void ExcelStatistics_ReportsExcelImportWithOrWithoutProduct(string inTouchVersion, string serial)
        {
            // With null nothing is installed and the serial is "00000". With 11.1.2 the licence
            // line for 11.1 supplies 12345.
            if (inTouchVersion != null)
            {
                Install(0, "InTouch", inTouchVersion);
            }

            var statistics = Statistics("cyveNor;cyveNor.ExcelStatistics");

            Assert.Equal("Excel Import", statistics["Application"]);
            Assert.Equal("0", statistics["Version"]);
            Assert.Equal(serial, statistics["Serial"]);
        }

        /// <summary>
        /// Below 17 the type and serial come from the licence line of major.minor; from 17 on they are
        /// Unknown and "00000" even with a line for the version.
        /// </summary>
        [Theory]
        [InlineData("11.1.2", LicenseType.NodeLevel, "12345")]
        [InlineData("11.10.0", LicenseType.Unknown, "00000")]
        [InlineData("16.9.99", LicenseType.SiteLevel, "16901")]
        [InlineData("17.0.100", LicenseType.Unknown, "00000")]
        [InlineData("20.1.0", LicenseType.Unknown, "00000")]
        public void InTouchLicensing_TakesLicenceFileBelowVersion17(string version, LicenseType type, string serial)
        {
            // For example, 11.10.0 reduces to 11.10, which has no line, so the result is Unknown
            // rather than the 11.1 entry. 16.9.99 finds 16.9 and gives SiteLevel and 16901.
            Install(0, "InTouch", version);

            var licensing = new InTouchLicensing().GetLicensingInfo();

            Assert.Equal(("InTouch", version, type, serial), (licensing.ProductName, licensing.Version, licensing.LicenseType, licensing.SerialNumber));
        }

        /// <summary>
        /// The product argument indexes Products. Install seeds the packed code as a value under
        /// the upgrade key, and a DisplayName and DisplayVersion under the uninstall entry of the
        /// plain code, which is exactly what Dispose deletes.
        /// </summary>
        private static void Install(int product, string name, string version)
        {
            var (upgradeKey, packed, code) = Products[product];
            using (var upgrade = Registry.LocalMachine.CreateSubKey(upgradeKey))
            using (var uninstall = Registry.LocalMachine.CreateSubKey(UninstallKey + code))
            {
                // Only the value's name matters, so its data is left empty.
                upgrade.SetValue(packed, string.Empty);
                uninstall.SetValue("DisplayName", name);
                uninstall.SetValue("DisplayVersion", version);
            }
        }

        /// <summary>The host's part: the type from its "assembly;type" string, created, asked.</summary>
        private static Dictionary<string, string> Statistics(string assemblyAndType)
        {
            var names = assemblyAndType.Split(';');
            // If the type is not found, GetType returns null and CreateInstance throws. A type
            // that does not implement IPublisherStatistics fails the cast.
            var publisher = (IPublisherStatistics)Activator.CreateInstance(Assembly.Load(names[0]).GetType(names[1]));
            // ToDictionary throws on a repeated Name, so duplicate statistics fail the test.
            return publisher.GetStatistics().ToDictionary(value => value.Name, value => value.Value);
        }
    }
}
