namespace Historian.CBE
{
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Finds the certificate of a thumbprint in the personal ("My") stores: the current user's first,
    /// then the machine's. Under Mono these are ~/.config/.mono/certs/My and /usr/share/.mono/certs/My,
    /// and a certificate's private key is the key pair Mono keeps for it (certmgr -importKey).
    /// </summary>
    internal static class Certificates
    {
        internal static X509Certificate2 Find(string thumbprint)
        {
            foreach (var location in new[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine })
            {
                using (var store = new X509Store(StoreName.My, location))
                {
                    store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                    var found = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                    if (found.Count > 0)
                    {
                        return found[0];
                    }
                }
            }

            throw new CryptographicException("No certificate with thumbprint " + thumbprint + " in the My stores.");
        }
    }
}
