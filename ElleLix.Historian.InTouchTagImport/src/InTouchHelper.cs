using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;

namespace ElleLix.Historian.InTouchTagImport
{
    /// <summary>
    /// Helper methods to retrieve InTouch settings
    /// </summary>
    public static class InTouchHelper
    {
        #region Private Extern APIs
        /// <summary>
        /// To get the string value of a specific key in the particular section
        /// </summary>
        /// <param name="section">section name in the file</param>
        /// <param name="key">key name in the file</param>
        /// <param name="definition">default value</param>
        /// <param name="value">to retrieve the result</param>
        /// <param name="size">allocated memory size</param>
        /// <param name="filePath">file path</param>
        /// <returns>value length</returns>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string definition, StringBuilder value, int size, string filePath);
        #endregion

        #region Internal Properties
        /// <summary>
        /// The InTouch tags file name is tagname.x
        /// </summary>
        internal static string TagsFileName { get { return "tagname.x"; } }

        /// <summary>
        /// The InTouch tags Ext file name is tag_ext.x
        /// </summary>
        internal static string TagExtFileName { get { return "tag_ext.x"; } }

        /// <summary>
        /// The InTouch security file name is appedit.lok
        /// </summary>
        internal static string AppLockEditFileName { get { return "appedit.lok"; } }
        #endregion

        #region Internal Methods
        /// <summary>
        /// The CanAccessTagNameFile method can be used to determine
        /// if the tagname.x file is accessible.
        /// </summary>
        /// <param name="checkAppLock">Check for the appedit.lok file.
        /// true to check for appedit.lok file. false do not check for appedit.lok file (default is true).</param>
        /// <returns>A Boolean value indicating whether or not the tagname.x file is accessible.</returns>
        internal static bool CanAccessTagNameFile(bool checkAppLock = true)
        {
            // Resolves the folder from the settings file on every call and defaults to checking
            // for the edit lock file.
            return CanAccessTagNameFile(GetIntouchApplicationPath(), checkAppLock);
        }

        /// <summary>
        /// The CanAccessTagNameFile method can be used to determine
        /// if the tagname.x file is accessible.
        /// </summary>
        /// <param name="path">The input path of the folder holding the file.</param>
        /// <returns>A Boolean value indicating whether or not the tagname.x file is accessible.</returns>
        internal static bool CanAccessTagNameFile(string path, bool checkAppLock = true)
        {
            // A null or empty path falls back to the folder named in the settings file, which may
            // itself be empty.
            if (String.IsNullOrEmpty(path))
                path = GetIntouchApplicationPath();

            // Stays false unless the tag file is actually opened, so a lock file or a swallowed
            // IOException both report the file as not accessible.
            bool canAccessTagNameFile = false;

            // Only IOException is caught. Other exceptions from Path.Combine or FileStream, such
            // as a bad path or denied access, still reach the caller.
            try
            {
                string appLockFilePath = Path.Combine(path, AppLockEditFileName);
                // The lock file is checked first. When it exists, the tag file is never opened and
                // the result is false even if it could be read.
                if (checkAppLock &&
                    !String.IsNullOrWhiteSpace(appLockFilePath) &&
                    File.Exists(appLockFilePath))
                {
                    // The lock file means the application is open for editing, so reading tags now
                    // is refused.
                    canAccessTagNameFile = false;
                }
                else if (!String.IsNullOrWhiteSpace(Path.Combine(path, TagsFileName)))
                {
                    // FileShare.ReadWrite lets the open succeed while another process has the file
                    // open for writing. The stream is closed at once, so this only proves the file
                    // can be opened.
                    using (FileStream fs = new FileStream(Path.Combine(path, TagsFileName), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) { canAccessTagNameFile = fs.CanRead; }
                }
            }
            catch (IOException)
            {
                //ignored
            }

            // False covers a present lock file, a missing or unreadable tag file, and an
            // IOException.
            return canAccessTagNameFile;
        }

        /// <summary>
        ///  Determine whether InTouch is installed,  the InTouch must be intialized at least Once.
        /// </summary>
        /// <returns> true means InTouch is installed,the InTouch must be intialized at least Once</returns>
        internal static bool IsInTouchInstalled()
        {
            // Reports installed only when the tag file exists in the configured folder. An empty
            // folder setting makes Path.Combine yield just the file name, which is then looked up
            // relative to the working directory.
            return File.Exists(Path.Combine(GetIntouchApplicationPath(), TagsFileName));
        }

        /// <summary>
        /// (determine)If v9.0 or higher InTouch is installed
        /// </summary>
        /// <returns> true means InTouch version is v9.0 or higher</returns>
        internal static bool IsValidInTouchVersionInstalled()
        {
            // The version read from the file is discarded by this overload. It is initialised only
            // because it must be assigned before being passed by ref.
            int version = -1;
            // Uses the folder from the settings file on every call.
            return IsValidInTouchVersionInstalled(GetIntouchApplicationPath(), ref version);
        }

        /// <summary>
        /// Check installed version of InTouch and tell if version is 9.0 or higher
        /// </summary>
        /// <returns> true means InTouch version is v9.0 or higher</returns>
        internal static bool IsValidInTouchVersionInstalled(string applicationPath, ref int version)
        {
            // Only IOException is handled here. FileNotFoundException and
            // DirectoryNotFoundException derive from it, so a missing file returns false.
            try
            {
                // The version is a single byte at offset 4 of the tag file. ReadByte returns -1
                // when the file is shorter than five bytes, which fails the check below.
                using (FileStream fs = new FileStream(Path.Combine(applicationPath, TagsFileName), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                { fs.Position = 4; version = fs.ReadByte(); }

                // Return true if the version is v9.0 or higher
                return version >= 5;
            }
            catch (IOException)
            {
                // Reset so the caller never sees a partly read value after a failed read.
                version = -1;
                // Any read failure is treated the same as an unsupported version.
                return false;
            }
        }

        /// <summary>
        /// The applicationPath can be determined
        /// </summary>
        /// <returns>A Boolean value indicating whether or not the applicationPath is determined.</returns>
        internal static bool CanGetInTouchApplicationPath()
        {
            // Stays false when the settings file is missing, the key is absent, or reading fails.
            bool canGetInTouchApplicationPath = false;

            // Reads the settings file again on every call rather than reusing an earlier result.
            if (!String.IsNullOrEmpty(GetIntouchApplicationPath()))
                canGetInTouchApplicationPath = true;

            // True only when a non-empty folder string was read. The folder itself is not checked
            // for existence.
            return canGetInTouchApplicationPath;
        }

        /// <summary>
        /// The GetIntouchApplicationPath method can be used to determine
        /// what the applicationPath is for the machine.
        /// </summary>
        /// <returns>The applicationPath of the InTouch tagname.x file
        /// or String.Empty if not found.</returns>
        internal static string GetIntouchApplicationPath()
        {
            // Returned unchanged when no settings file is found, so callers must handle an empty
            // string.
            string InTouchApplicationPath = string.Empty;

            // Stays empty when the Windows folder variable is not set on older systems, which
            // skips the lookup.
            string win_ini_filename = String.Empty;
            // Major version 5 and below uses the classic win.ini under the Windows folder. Newer
            // systems use a per-user copy under local application data.
            if (Environment.OSVersion.Version.Major <= 5)
            {
                // The environment variable can be missing, so it is tested before building the
                // path.
                string windir = Environment.GetEnvironmentVariable("windir");
                // Whitespace-only values are treated the same as a missing variable.
                if (!String.IsNullOrWhiteSpace(windir))
                    win_ini_filename = Path.Combine(windir, "win.ini");
            }
            else
            {
                // The per-user settings file sits in a fixed subfolder of the local application
                // data folder.
                win_ini_filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Galleto\win.ini");
            }

            // The profile API is only called when the settings file exists, so a missing file
            // yields an empty path, not an error.
            if (!String.IsNullOrEmpty(win_ini_filename) && (File.Exists(win_ini_filename)))
            {
                // The buffer capacity matches the size passed to the API, so a longer value is
                // truncated to fit.
                StringBuilder stringValue = new StringBuilder(255);
                // Any exception from the native call, including one thrown while loading it, is
                // turned into an empty path.
                try
                {
                    // Reads key ApplicationDirectory in section InTouch. Empty is the default when
                    // the key is absent. The returned length is not used.
                    GetPrivateProfileString("InTouch", "ApplicationDirectory", string.Empty, stringValue, 255, win_ini_filename);
                    // The string builder holds only the characters written by the API, so the
                    // result is the folder text without trailing padding.
                    InTouchApplicationPath = stringValue.ToString();
                }
                catch
                {
                    // Failure to read is reported the same way as a missing key.
                    InTouchApplicationPath = string.Empty;
                }
            }

            // Either the configured folder text, unvalidated, or an empty string.
            return InTouchApplicationPath;
        }
        #endregion
    }
}
