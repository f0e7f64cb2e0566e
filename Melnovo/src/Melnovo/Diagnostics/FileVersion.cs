/*
 * Builds version strings for installed components by reading their install locations from the
 * registry, each string being the file's version resource followed by its creation date. The
 * configuration lookup goes through strBasePath, which the static constructor points at the 32-bit
 * registry view on 64-bit Windows; the publisher and DMZ lookups use fixed paths. Every public
 * getter catches its errors and returns placeholder text instead of throwing. The DMZ getter also
 * logs listener and forward-proxy settings read from a JSON file under common application data.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Melnovo.Diagnostics
{
    public static class FileVersion
    {
        private static string strBasePath;

        /// <summary>
        /// Runs once before first use, so strBasePath is fixed for the life of the process.
        /// </summary>
        static FileVersion()
        {
            if(Environment.Is64BitOperatingSystem)
            {
                strBasePath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node";
            }
            else
            {
                strBasePath = @"HKEY_LOCAL_MACHINE\SOFTWARE";
            }
        }
       
        public static string GetConfigVersion()
        {
            try
            {
                // Registry.GetValue gives null when the key is missing, but gives the default ""
                // when the key exists without InstallPath; that empty string still goes on to
                // GetVersion.
                object oValue = Registry.GetValue(strBasePath + @"\ElleLix\Historian\Setup", "InstallPath", "");

                if (oValue != null)
                {
                    return GetVersion(oValue.ToString(), "aahCfgSvc.exe");
                }
                else
                {
                    return @"Not Found.";
                }
            }
            catch (Exception ex)
            {
               
                Logger.ExceptionMSG("GetConfigVersion: Exception-" + ex.Message);
                return "Not Found";
            }
        }
        
        public static string GetPublisherVersion()
        {
            try
            {
                object oValue = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ElleLix\HistorianPublisher\Setup", "LaunchTarget", "");

                if (oValue != null)
                {
                    // Path.Combine with an empty second part returns the first unchanged, so
                    // LaunchTarget must already be the full path of the file.
                    return GetVersion(oValue.ToString(), "");
                }
                else
                {
                    return @"Not Found.";
                }
            }
            catch (Exception ex)
            {
                Logger.ExceptionMSG("GetPublisherVersion-" + ex.Message);
                return @"Not Found.";
            }
        }

        public static string GetDMZSecureLinkVersion()
        {
            try
            {
                object oValue = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ElleLix\SecureLink\Setup", "LaunchTarget", "");

                if (oValue != null)
                {
                    // Runs first so its listener line is logged before the version; it swallows
                    // its own errors, so it never changes the returned string.
                    GetDMZConfig();
                    return GetVersion(oValue.ToString(), "");
                }
                else
                {
                    return @"Not Found.";
                }
            }
            catch (System.NullReferenceException)
            {
                return "File doesn't exist.";
            }
            catch (Exception ex)
            {
                Logger.ExceptionMSG("GetDMZSecureLinkVersion: Exception-" + ex.Message);
                return "unabe to find.";
            }

        }

        private static string GetVersion(string path, string file)
        {
            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(Path.Combine(path, file));

            DateTime fileDate = System.IO.File.GetCreationTime(Path.Combine(path, file));
            string datestring = fileDate.ToString("dd-MMM-yyyy");   // format to skip the time

            // The result is the version, two spaces, then the date as day, abbreviated month and
            // four-digit year; a file without a version resource contributes an empty version
            // part.
            return myFileVersionInfo.FileVersion + "  " + datestring;
        }

        public static void GetDMZConfig()
        {
            try
            {
                using (StreamReader r = new StreamReader(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\ElleLix\\Historian\\DMZ\\Configuration\\Config.json"))
                {

                    var json = r.ReadToEnd();
                    var jarr = JObject.Parse(json.ToString());
                    // A missing section or key makes this indexer chain throw, and the empty catch
                    // below drops the error, so nothing is logged for a missing or malformed file.
                    string UpStreamipString = jarr["UpstreamProxy"]["Address"].ToString();
                    string UpStreamPortString = jarr["UpstreamProxy"]["Port"].ToString();
                    string ListenerIpString = jarr["Server"]["Address"].ToString();
                    string ListenerPortString = jarr["Server"]["Port"].ToString();
                    string upstreamResults;
                    // An empty upstream address means traffic goes out directly; an empty listener
                    // address below means the listener accepts on every address.
                    if (UpStreamipString == "")
                    {
                        upstreamResults = "without a forward proxy";
                    }
                    else
                    {
                        upstreamResults = "forwarding to " + UpStreamipString + ":" + UpStreamPortString + " ";
                    }
                    string serververResults;
                    if (ListenerIpString == "")
                    {
                        serververResults = "(all addresses), Port:" + ListenerPortString;
                    }
                    else
                    {
                        serververResults = "(" + ListenerIpString + ":" + ListenerPortString + ")";
                    }


                    Logger.Info("DMZ Secure Link is listening on " + serververResults + " and " + upstreamResults);
                }
          
                
            }
            catch (Exception)
            {


            }
        }
    }

   
}
