// Stand-in for the alarm publisher (aahAlarmPublisher.exe), a program of the historian that is not
// part of this project. Part 003 (the tag import) starts it with -sid after it has written the alarm
// configuration and its hosting entry. This stand-in only shows that it was started: it appends the
// time and its arguments to common application data/ElleLix/Logs/aahAlarmPublisher.log and ends.
// build.sh compiles it with mcs into the folder above out/, where the tag import looks for it.
using System;
using System.IO;

internal static class AlarmPublisher
{
    private static void Main(string[] args)
    {
        var log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ElleLix", "Logs", "aahAlarmPublisher.log");
        Directory.CreateDirectory(Path.GetDirectoryName(log));
        File.AppendAllText(log, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " started: " + string.Join(" ", args) + Environment.NewLine);
    }
}
