/*
 * Writes each diagnostic line both to the console, coloured by level, and to a text file that the
 * static constructor opens under common application data with a timestamp in its name. The public
 * methods add a tag and pass a level code to Log; the console copy drops the tag while the file
 * keeps it. ExceptionMSG and ExceptionTrace write only to the file. closelog closes the shared
 * writer, so it has to come after the last logging call.
 */
using System;
using System.IO;

namespace Melnovo.Diagnostics
{
    public static class Logger
    {
        /// <summary>
        /// Turns the console echo on or off; it starts true, and the file copy is written either
        /// way.
        /// </summary>
        public static bool logToConsole { get; set; }
        private static StreamWriter devlog;

        static Logger()
        {
            logToConsole = true;
            string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            path += @"\ElleLix\InsightPublisherDiagnostics";
            
            // If directory does not exist, create it
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }

            // The name carries the start time to the second (yyyyMMddHHmmss digits after
            // PublisherDiagnosticsLOG), so each run normally gets its own file.
            devlog = new StreamWriter(path + @"\PublisherDiagnosticsLOG" + getDateTime("yyyyMMddHHmmss") + ".txt");

        }

        public static void Info(string msg)
        {
            Log("INFO:  " + msg, 0);
        }

        public static void LogMsgwithTime(string msg)
        {
            TimeZone tz = TimeZone.CurrentTimeZone;
            // StandardName is used even while daylight saving time is in effect.
            Log(msg + " " + getDateTime("dd-MMM-yyyy HH:mm:ss") + " " + tz.StandardName, 0);
        }
        public static void LogDateTime()
        {
            // An empty format makes getDateTime use the current culture's default date and time
            // text.
            Log(getDateTime(string.Empty), 0);
        }

        public static void Warning(string msg)
        {
            Log("WARN:  " + msg, 2);
        }

        public static void LogEmptyLine(int n)
        {
            for (int i = 0; i < n; i++)
            {
              // Each blank line is a single space sent at level 0, so it reaches the file and,
              // when enabled, the console.
              Log(" ", 0);
            }
        }
      
        public static void Error(string msg)
        {
            Log("ERROR: " + msg, 1);
        }

        public static void Success(string msg)
        {
            Log("INFO:  " + msg, 3);
        }

        public static void Highlight(string msg)
        {
            Log("INFO:  " + msg, 4);
        }

        public static void ExceptionMSG(string msg)
        {
            DevLog("ERROR:  " + msg);
        }
        public static void ExceptionTrace(string msg)
        {
            DevLog("StackTrace:  " + msg);
        }
        private static void DevLog(string msg)
        {
            devlog.WriteLine(msg);
            // Setting AutoFlush to true also flushes what is buffered, so each line reaches the
            // file at once even if closelog is never called.
            devlog.AutoFlush = true;
        }
        /// <summary>
        /// Level codes: 0 plain, 1 red, 2 yellow, 3 green, 4 cyan; any other value writes only to
        /// the file.
        /// </summary>
        private static void Log(string msg, int i)
        {
            string consolemsg = "";
            if (i == 0)
            {
                if (logToConsole)
                {
                    if (msg.Contains("INFO:"))
                    {
                        // Replace removes every "INFO:" in the text and Trim drops the padding, so
                        // "INFO:  done" shows as "done".
                        consolemsg = msg.Replace("INFO:", "").Trim();
                    }
                    else
                    {
                        consolemsg = msg;
                    }
                    Console.WriteLine(consolemsg);
                }
                
            }
            if (i == 1)
            {
                // The colour is set and reset even when console output is off, so the console
                // returns to its default colour after each call.
                Console.ForegroundColor = ConsoleColor.Red;
                if (logToConsole)
                {
                    if (msg.Contains("ERROR:"))
                    {
                        consolemsg = msg.Replace("ERROR:", "").Trim();
                    }
                    else
                    {
                        consolemsg = msg;
                    }
                    Console.WriteLine(consolemsg);
                }
                 
                Console.ResetColor();
            }
            if (i == 2)
            {
                Console.ForegroundColor = ConsoleColor.Yellow;
                if (logToConsole)
                {
                    if (msg.Contains("WARN:"))
                    {
                        consolemsg = msg.Replace("WARN:", "").Trim();
                    }
                    else
                    {
                        consolemsg = msg;
                    }
                    Console.WriteLine(consolemsg);
                }
                    
                Console.ResetColor();
                
            }
            if (i == 3)
            {
                Console.ForegroundColor = ConsoleColor.Green;
                if (logToConsole)
                {
                    if (msg.Contains("INFO:"))
                    {
                        consolemsg = msg.Replace("INFO:", "").Trim();
                    }
                    else
                    {
                        consolemsg = msg;
                    }
                    Console.WriteLine(consolemsg);
                }
                   
                Console.ResetColor();
            }
               
            if (i == 4)
            {
                Console.ForegroundColor = ConsoleColor.Cyan;
                if (logToConsole)
                {
                    if (msg.Contains("INFO:"))
                    {
                        consolemsg = msg.Replace("INFO:", "").Trim();
                    }
                    else
                    {
                        consolemsg = msg;
                    }
                    Console.WriteLine(consolemsg);
                }
                
                Console.ResetColor();
            }
                

            // The file always gets the full tagged message, whatever the level or console setting.
            devlog.WriteLine(msg);
            devlog.AutoFlush = true;
        }

        private static string getDateTime(string format)
        {
            DateTime dt = DateTime.Now;

            if (string.IsNullOrEmpty(format))
            {
                return dt.ToString(System.Globalization.CultureInfo.CurrentCulture);
            }
            else
            {
                return dt.ToString(format);
            }
        }

        public static void closelog()
        {
            devlog.Close();
        }
    }
}
