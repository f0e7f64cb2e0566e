/*
 * Reports InTouch licensing: it trims the installed InTouch version to major.minor, returns
 * Unknown for 17 and later, and otherwise asks the shared license-file parser for type and serial.
 */
using System;
using System.Security.Permissions;
using ElleLix.CloudHistorian.Contract;
using System.Globalization;
using ElleLix;

namespace cyveNor
{
    public class InTouchLicensing : IPublisherLicensing
    {
        /// <summary>
        /// Shared by all instances, so each constructor call reprocesses the license file on this
        /// one object.
        /// </summary>
        private static ExtractLicenseInfo licenseInfo = new ExtractLicenseInfo();
        public InTouchLicensing()
        {
            licenseInfo.ProcessLicenseFile();
        }
        public LicensingResponse GetLicensingInfo()
        {
            var program = "InTouch";
            string version = ExtractProductInfo.GetProductVersion(Constants.InTouchUpgradeCode);
            if(!string.IsNullOrEmpty(version))
            {
                string[] versionArray = version.Split('.');
                // For example 16.5.1234 becomes 16.5 and takes the license-file path, while 17.0.1
                // becomes 17.0 and returns Unknown with serial 00000.
                version = versionArray[0] + "." + versionArray[1];
            }

            LicensingResponse licensingStatus = new LicensingResponse()
            {
                LicenseType = LicenseType.SiteLevel,
                SerialNumber = "00000",
                ProductName = "InTouch",
                Version = ExtractProductInfo.GetProductVersion(Constants.InTouchUpgradeCode)
            };

            if (Convert.ToDouble(version, CultureInfo.InvariantCulture) >= 17)
            {
                licensingStatus.LicenseType = LicenseType.Unknown;
                return licensingStatus;
            }

            licensingStatus.LicenseType = licenseInfo.GetLicenseType(program, version);
            licensingStatus.SerialNumber = licenseInfo.GetSerialNo(program, version);

            return licensingStatus;
        }
    }
}
