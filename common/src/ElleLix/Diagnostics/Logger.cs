namespace ElleLix.Diagnostics
{
    using System;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Writes each message with its time and level to the program's log file,
    /// common application data\ElleLix\Logs\&lt;program&gt;.log; information, warnings and errors
    /// go to the console as well.
    /// </summary>
    public static class Logger
    {
        private static readonly object Sync = new object();

        public static string LogFilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "ElleLix",
            "Logs",
            (Assembly.GetEntryAssembly()?.GetName().Name ?? "ElleLix") + ".log");

        public static void LogInfo(string message) => Write("INFO", message, true);

        public static void LogWarning(string message) => Write("WARNING", message, true);

        public static void LogError(string message) => Write("ERROR", message, true);

        public static void LogTrace(string message) => Write("TRACE", message, false);

        private static void Write(string level, string message, bool toConsole)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level}: {message}";
            if (toConsole)
            {
                Console.WriteLine(line);
            }

            lock (Sync)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                    File.AppendAllText(LogFilePath, line + Environment.NewLine);
                }
                catch (Exception)
                {
                    // Logging never stops the caller.
                }
            }
        }
    }
}
