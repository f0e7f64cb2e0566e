/*
 * Reads InTouch application settings from disk so the migrator can find and check an InTouch
 * application folder. The folder is read from the ApplicationDirectory key of the InTouch section
 * in a win.ini file, and the other checks build their file paths from it. The tag file tagname.x
 * serves three purposes: its presence, whether it can be opened for reading unless an appedit.lok
 * file sits beside it, and a version byte read from it. The class keeps no state, so the methods
 * can be called in any order.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ElleLix.Historian.InTouchTagImport
{
    /// <summary>
    /// Class for handling InTouch application file management.
    /// </summary>
    public static class InTouchHelper
    {
        #region P/Invoke GetPrivateProfileString
        /// <summary>
        /// Calls the GetPrivateProfileString functions in the KERNEL32 DLL.
        /// </summary>
        /// <param name="section">Section name. May be empty.</param>
        /// <param name="key">Key name. May be empty.</param>
        /// <param name="definition">Default string returned if key cannot be found.</param>
        /// <param name="value">Returning string buffer.</param>
        /// <param name="size">Size of the value string buffer.</param>
        /// <param name="filePath">Filename.</param>
        /// <returns>Number of characters in the returned value buffer.</returns>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern int GetPrivateProfileString(string section, string key, string definition, StringBuilder value, int size, string filePath);
        #endregion

        internal static string TagsFileName
        {
            get { return "tagname.x"; }
        }

        internal static string TagExtFileName
        {
            get { return "tag_ext.x"; }
        }

        internal static string AppLockEditFileName
        {
            get { return "appedit.lok"; }
        }

        internal static bool CanAccessTagNameFile(bool checkAppLock = true)
        {
            return CanAccessTagNameFile(GetIntouchApplicationPath(), checkAppLock);
        }

        /// <summary>
        /// An empty or null path falls back to the configured application folder; only IOException
        /// (including a missing file) is turned into false, and other exceptions reach the caller.
        /// </summary>
        internal static bool CanAccessTagNameFile(string path, bool checkAppLock = true)
        {
            if (string.IsNullOrEmpty(path))
            {
                path = GetIntouchApplicationPath();
            }

            bool readable = false;

            try
            {
                //If Checking Application is Locked and Edit File Exists then cannot access the tag name file.
                string appLockFile = Path.Combine(path, AppLockEditFileName);
                // With checkAppLock set, the presence of appedit.lok alone yields false and the
                // tag file is never opened.
                if (checkAppLock && !string.IsNullOrWhiteSpace(appLockFile) && File.Exists(appLockFile))
                {
                    readable = false;
                }
                else if (!string.IsNullOrWhiteSpace(Path.Combine(path, TagsFileName)))
                {
                    // FileShare.ReadWrite lets the open succeed while another process holds the
                    // tag file open for writing; the stream is closed right after the check.
                    using (FileStream tagsStream = new FileStream(Path.Combine(path, TagsFileName), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        readable = tagsStream.CanRead;
                    }
                }
            }
            catch (IOException)
            {

            }

            return readable;
        }

        internal static bool IsInTouchInstalled()
        {
            return File.Exists(Path.Combine(GetIntouchApplicationPath(), TagsFileName));
        }

        internal static bool IsValidInTouchVersionInstalled()
        {
            int version = -1;
            return IsValidInTouchVersionInstalled(GetIntouchApplicationPath(), ref version);
        }

        /// <summary>
        /// The version is the single byte at offset 4 of tagname.x, and values of 5 or more count
        /// as valid; the ref argument is set to -1 when the file cannot be read.
        /// </summary>
        internal static bool IsValidInTouchVersionInstalled(string applicationPath, ref int version)
        {
            try
            {
                using (FileStream fs = new FileStream(Path.Combine(applicationPath, TagsFileName), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    fs.Position = 4;
                    // ReadByte returns -1 when the file is shorter than five bytes, which then
                    // fails the version test.
                    version = fs.ReadByte();
                }
                return version >= 5;
            }
            catch (IOException)
            {
                version = -1;
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether <see cref="GetIntouchApplicationPath"/> can be found successfully.
        /// </summary>
        internal static bool CanGetInTouchApplicationPath()
        {
            // True whenever the configured ApplicationDirectory value is non-empty; the folder is
            // not checked for existence.
            bool can = false;
            if (!string.IsNullOrEmpty(GetIntouchApplicationPath()))
            {
                can = true;
            }
            return can;
        }

        /// <summary>
        /// Returns an empty string when the ini file is missing or the call throws; a missing key
        /// also gives empty, because that is the default passed in.
        /// </summary>
        internal static string GetIntouchApplicationPath()
        {
            string appPath = string.Empty;
            string fileName = string.Empty;

            // Major version 5 or lower reads %windir%\win.ini; newer systems read the win.ini in a
            // subfolder of the user's local application data.
            if (Environment.OSVersion.Version.Major <= 5)
            {
                string windowsFolder = Environment.GetEnvironmentVariable("windir");
                if (!string.IsNullOrWhiteSpace(windowsFolder))
                {
                    fileName = Path.Combine(windowsFolder, "win.ini");
                }
            }
            else
            {
                fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Galleto\\win.ini");
            }

            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                // The buffer holds 255 characters, so a longer directory value comes back
                // truncated.
                StringBuilder appDirectory = new StringBuilder(255);
                try
                {
                    GetPrivateProfileString("InTouch", "ApplicationDirectory", string.Empty, appDirectory, 255, fileName);
                    appPath = appDirectory.ToString();
                }
                catch
                {
                    appPath = string.Empty;
                }
            }
            return appPath;
        }
    }
}
