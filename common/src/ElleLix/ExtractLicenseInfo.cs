namespace ElleLix
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using ElleLix.CloudHistorian.Contract;

    /// <summary>
    /// Reads the licence file the product keeps:
    /// common application data\ElleLix\Licensing\License.txt (under Mono /usr/share/ElleLix/Licensing/License.txt),
    /// plain text, one licence a line: program,version,licence type,serial number
    /// for example "InTouch,11.1,SiteLevel,12345". The version is major.minor, the type a
    /// <see cref="LicenseType"/> name. It only reads the file: with no file, or no line for the
    /// program and version, the type is Unknown and the serial number "00000".
    /// </summary>
    public class ExtractLicenseInfo
    {
        private const string DefaultSerialNo = "00000";

        public static string LicenseFilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "ElleLix",
            "Licensing",
            "License.txt");

        private List<string[]> licenses = new List<string[]>();

        /// <summary>
        /// Reads the licence file again, keeping each line of four fields.
        /// </summary>
        public void ProcessLicenseFile()
        {
            this.licenses = File.Exists(LicenseFilePath)
                ? File.ReadAllLines(LicenseFilePath).Select(line => line.Split(',').Select(field => field.Trim()).ToArray()).Where(fields => fields.Length == 4).ToList()
                : new List<string[]>();
        }

        public LicenseType GetLicenseType(string program, string version)
        {
            var license = this.Find(program, version);
            return license != null && Enum.TryParse(license[2], true, out LicenseType type) ? type : LicenseType.Unknown;
        }

        public string GetSerialNo(string program, string version)
        {
            return this.Find(program, version)?[3] ?? DefaultSerialNo;
        }

        private string[] Find(string program, string version)
        {
            return this.licenses.FirstOrDefault(fields => string.Equals(fields[0], program, StringComparison.OrdinalIgnoreCase) && fields[1] == version);
        }
    }
}
