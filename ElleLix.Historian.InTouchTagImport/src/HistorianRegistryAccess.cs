namespace ElleLix.Historian.InTouchTagImport
{
    using Microsoft.Win32;

    /// <summary>
    /// Writes the historian's settings in the local machine registry.
    /// </summary>
    internal static class HistorianRegistryAccess
    {
        /// <summary>
        /// Sets a string value under HKEY_LOCAL_MACHINE\keyPath in the 32-bit registry view,
        /// creating the key when it is missing.
        /// </summary>
        internal static void SetRegistry32Value(string keyPath, string name, string value)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var key = baseKey.CreateSubKey(keyPath))
            {
                key.SetValue(name, value);
            }
        }
    }
}
