/*
 * Signals a pending reboot through the exit code: 1 if Session Manager holds a
 * PendingFileRenameOperations value, otherwise 0, even when reading the registry fails.
 */
using System;
using Microsoft.Win32;

namespace CheckPendingReboot
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                RegistryKey rkSM = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\");
                if (rkSM != null)
                {
                    object pendingReboot = rkSM.GetValue("PendingFileRenameOperations");
                    // Only the value's presence counts, so even an empty value gives 1.
                    if (pendingReboot != null)
                    {
                        Environment.Exit(1);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
