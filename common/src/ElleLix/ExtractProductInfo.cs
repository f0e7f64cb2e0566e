namespace ElleLix
{
    using System.Linq;
    using Microsoft.Win32;

    /// <summary>
    /// Name and version of an installed product, found as Windows Installer records it: the upgrade
    /// code's packed form under SOFTWARE\Classes\Installer\UpgradeCodes lists the packed product
    /// codes, and the product's uninstall entry holds DisplayName and DisplayVersion.
    /// Both answer null when the product is not installed.
    /// </summary>
    public static class ExtractProductInfo
    {
        private const string UpgradeCodesKey = @"SOFTWARE\Classes\Installer\UpgradeCodes\";

        private static readonly string[] UninstallKeys =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\",
        };

        public static string GetProductName(string upgradeCode) => ReadProductValue(upgradeCode, "DisplayName");

        public static string GetProductVersion(string upgradeCode) => ReadProductValue(upgradeCode, "DisplayVersion");

        private static string ReadProductValue(string upgradeCode, string valueName)
        {
            using (var upgradeKey = Registry.LocalMachine.OpenSubKey(UpgradeCodesKey + Pack(upgradeCode)))
            {
                var packedProductCode = upgradeKey?.GetValueNames().FirstOrDefault(name => name.Length == 32);
                if (packedProductCode == null)
                {
                    return null;
                }

                var productCode = Unpack(packedProductCode);
                foreach (var uninstallKey in UninstallKeys)
                {
                    using (var productKey = Registry.LocalMachine.OpenSubKey(uninstallKey + productCode))
                    {
                        var value = productKey?.GetValue(valueName);
                        if (value != null)
                        {
                            return value.ToString();
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Windows Installer's packed GUID: the first three groups reversed, then each byte of the
        /// last two groups with its two hex digits swapped.
        /// </summary>
        private static string Pack(string guid)
        {
            var hex = guid.Trim('{', '}').Replace("-", string.Empty).ToUpperInvariant();
            var packed = Reverse(hex.Substring(0, 8)) + Reverse(hex.Substring(8, 4)) + Reverse(hex.Substring(12, 4));
            for (var i = 16; i < 32; i += 2)
            {
                packed += hex[i + 1].ToString() + hex[i];
            }

            return packed;
        }

        private static string Unpack(string packed)
        {
            var hex = Pack(packed);
            return "{" + hex.Substring(0, 8) + "-" + hex.Substring(8, 4) + "-" + hex.Substring(12, 4) + "-" + hex.Substring(16, 4) + "-" + hex.Substring(20) + "}";
        }

        private static string Reverse(string text) => new string(text.Reverse().ToArray());
    }
}
