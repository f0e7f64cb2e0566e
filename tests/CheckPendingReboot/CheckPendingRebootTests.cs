/*
 * Runs CheckPendingReboot.exe with and then without a PendingFileRenameOperations value under the
 * machine's Session Manager key, and checks that the exit code follows it: 1 while a rename is
 * pending, 0 after the value is removed. Whatever value was there before is put back afterwards
 * with its original kind.
 */
namespace Tests
{
    using Microsoft.Win32;
    using Xunit;

    public class CheckPendingRebootTests
    {
        private const string SessionManager = @"SYSTEM\CurrentControlSet\Control\Session Manager";

        private const string Pending = "PendingFileRenameOperations";

        [Fact]
        public void ExitCodeTellsWhetherARenameIsPending()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(SessionManager))
            {
                var before = key.GetValue(Pending);
                // The original kind is kept so that the finally block rewrites an existing value
                // with the same registry type.
                var kind = before == null ? RegistryValueKind.MultiString : key.GetValueKind(Pending);
                try
                {
                    // One rename entry, a source path followed by an empty target.
                    key.SetValue(Pending, new[] { @"\??\C:\Temp\old.dll", string.Empty }, RegistryValueKind.MultiString);
                    // Flush writes the change out before the separate process started next reads
                    // the registry.
                    key.Flush();
                    Assert.Equal(1, TestSupport.Run("CheckPendingReboot.exe").ExitCode);

                    key.DeleteValue(Pending);
                    key.Flush();
                    Assert.Equal(0, TestSupport.Run("CheckPendingReboot.exe").ExitCode);
                }
                finally
                {
                    if (before != null)
                    {
                        key.SetValue(Pending, before, kind);
                    }
                    else
                    {
                        // false: no error if the value is already gone, as after the second step.
                        key.DeleteValue(Pending, false);
                    }
                }
            }
        }
    }
}
