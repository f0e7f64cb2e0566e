namespace ElleLix.Historian.InTouchTagImport
{
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using Microsoft.Win32;

    /// <summary>
    /// Helper classes for checking validation constraints.
    /// </summary>
    public static class InTouchHelper
    {
        /// <summary>
        /// Gets the name of the tag file.
        /// </summary>
        /// <value>name of the tag file.</value>
        internal static string TagsFileName
        {
            get { return "tagname.x"; }
        }

        /// <summary>
        /// Gets the name of the tag ext file.
        /// </summary>
        /// <value>name of the tag file.</value>
        internal static string TagExtFileName
        {
            get { return "tag_ext.x"; }
        }

        /// <summary>
        /// Gets the name of AppLockEdit file.
        /// </summary>
        /// <value>name of the tag file.</value>
        internal static string AppLockEditFileName
        {
            get { return "appedit.lok"; }
        }

        /// <summary>
        /// Can be access tag name file.
        /// </summary>
        /// <param name="checkAppLock">
        /// if set to <c>true</c> [check app lock].
        /// </param>
        /// <returns>
        /// true/false.
        /// </returns>
        internal static bool CanAccessTagNameFile(bool checkAppLock = true)
        {
            return CanAccessTagNameFile(GetIntouchApplicationPath(), checkAppLock);
        }

        /// <summary>
        /// Tags File has NO lock.
        /// </summary>
        /// <param name="checkAppLock">
        /// if set to <c>true</c> [check app lock].
        /// </param>
        /// <returns>
        /// true/false.
        /// </returns>
        internal static bool CanAccessTagNameFile(string path, bool checkAppLock = true)
        {
            // Null or empty falls back to the configured application path; if that is empty too,
            // the files are looked up relative to the current directory.
            if (string.IsNullOrEmpty(path))
            {
                path = GetIntouchApplicationPath();
            }

            bool tagFileCanRead = false;

            // Only IOException is caught; other exceptions, such as access denied or an invalid
            // path, reach the caller.
            try
            {
                string strAppLockFilename = Path.Combine(path, AppLockEditFileName);

                // if the check App Lock is false, then just check if we can open
                if (checkAppLock && !string.IsNullOrWhiteSpace(strAppLockFilename) && File.Exists(strAppLockFilename))
                {
                    tagFileCanRead = false;
                }
                else if (!string.IsNullOrWhiteSpace(Path.Combine(path, InTouchHelper.TagsFileName)))
                {
                    // FileShare.ReadWrite lets the open succeed while another process has the file
                    // open for writing, so only an exclusive lock makes this fail.
                    using (FileStream fs = new FileStream(
                        Path.Combine(path, InTouchHelper.TagsFileName),
                        FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        tagFileCanRead = fs.CanRead;
                    }
                }
            }
            catch (IOException)
            {
            }

            return tagFileCanRead;
        }

        /// <summary>
        /// Checks whether InTouch is installed on the system.
        /// </summary>
        /// <returns>
        /// true/false.
        /// </returns>
        internal static bool IsInTouchInstalled()
        {
            // An empty application path checks for the tag file in the current directory, so a
            // stray tagname.x there also counts as installed.
            return File.Exists(Path.Combine(GetIntouchApplicationPath(), TagsFileName));
        }

        /// <summary>
        /// Determines whether InTouch installed the correct version.
        /// Support InTouch 10.0+ only.
        /// </summary>
        /// <returns>
        /// true/false.
        /// </returns>
        internal static bool IsValidInTouchVersionInstalled()
        {
            int version = -1;
            return IsValidInTouchVersionInstalled(GetIntouchApplicationPath(), ref version);
        }

        /// <summary>
        /// Determines whether InTouch installed the correct version.
        /// Support InTouch 10.0+ only.
        /// </summary>
        /// <param name="applicationPath">Path to InTouch</param>
        /// <param name="version">Param we use to send back the version of InTouch we discover</param>
        /// <returns>
        /// true/false.
        /// </returns>
        internal static bool IsValidInTouchVersionInstalled(string applicationPath, ref int version)
        {
            // Exceptions other than IOException propagate; on success version holds the byte at
            // offset 4, or -1 when the file is shorter than 5 bytes.
            try
            {
                using (FileStream stream = new FileStream(
                    Path.Combine(applicationPath, TagsFileName),
                    FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // Version is stored in the "tagname.x" file in the single char after the first 4 bytes.
                    stream.Position = 4;
                    version = stream.ReadByte();
                }

                // The minimum supported level for tagname.x is 10.0 according to
                // the Structure Definition documentation.
                return version >= 5;
            }
            catch (System.IO.IOException)
            {
                version = -1;
                return false;
            }
        }

        /// <summary>
        /// Determines whether this instance [can get in touch application path].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance [can get in touch application path]; otherwise, <c>false</c>.
        /// </returns>
        internal static bool CanGetInTouchApplicationPath()
        {
            bool canGetIntouchAppPath = false;

            // Only says whether a value was read from the ini file, not whether that directory
            // exists.
            if (!string.IsNullOrEmpty(GetIntouchApplicationPath()))
            {
                canGetIntouchAppPath = true;
            }

            return canGetIntouchAppPath;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Design",
            "CA1060:MovePInvokesToNativeMethodsClass",
            Justification = "Since there's only one method we didn't create a NativeMethods class.")]
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(
            string section,
            string key,
            string definition,
            StringBuilder value,
            int size,
            string filePath);

        /// <summary>
        /// Gets InTouch application path.
        /// </summary>
        /// <returns>InTouch Application Path.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
                    "Microsoft.Design",
                    "CA1031:DoNotCatchGeneralExceptionTypes",
                    Justification = "Don't want any error types to flow back to the user.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Usage",
            "CA1806:DoNotIgnoreMethodResults",
            MessageId = "ElleLix.Historian.InTouchTagImport.InTouchHelper.GetPrivateProfileString(System.String,System.String,System.String,System.Text.StringBuilder,System.Int32,System.String)",
            Justification = "Don't need the return value, only require to get value from output parameter.")]
        internal static string GetIntouchApplicationPath()
        {
            // Stays empty when the ini file is missing or the lookup fails, so callers get an
            // empty string, never null.
            string intouchPath = string.Empty;

            string windowsIniFileName = string.Empty;

            // Master Windows version is built based on 6.2, so we will have to ignore the Microsoft deprecation
            // warning regarding the version check.
            if (System.Environment.OSVersion.Version.Major <= 5)
            {
                var windowsFolder = System.Environment.GetEnvironmentVariable("windir");

                if (!string.IsNullOrWhiteSpace(windowsFolder))
                {
                    windowsIniFileName = Path.Combine(windowsFolder, "win.ini");
                }
            }
            else
            {
                // better method for Win7+
                // the new location of this Win.Ini file is: [SystemDrive]\Users\[username]\AppData\Local\Galleto\win.ini
                windowsIniFileName = Path.Combine(
                        System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                        @"Galleto\win.ini");
            }

            if (!string.IsNullOrEmpty(windowsIniFileName) &&
                File.Exists(windowsIniFileName))
            {
                // Buffer and size passed to the call must match; longer paths come back cut to
                // fit.
                StringBuilder intouchPathStringBuilder = new StringBuilder(255);

                try
                {
                    // For IT, this file will always store values using Unicode. Do not change encoding
                    GetPrivateProfileString(
                            "InTouch",
                            "ApplicationDirectory",
                            string.Empty,
                            intouchPathStringBuilder,
                            255,
                            windowsIniFileName);

                    intouchPath = intouchPathStringBuilder.ToString();
                }
                catch
                {
                    intouchPath = string.Empty;
                }
            }

            return intouchPath;
        }
    }
}
