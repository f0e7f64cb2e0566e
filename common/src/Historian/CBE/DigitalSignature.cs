namespace Historian.CBE
{
    using System;
    using System.Security;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;

    /// <summary>
    /// Detached signatures of a text: RSA (PKCS#1 v1.5) with SHA-256 over the UTF-8 text, Base64 out,
    /// made and checked with the certificate of a thumbprint (see <see cref="Certificates"/>).
    /// </summary>
    public static class DigitalSignature
    {
        /// <summary>Signs the text with the private key of the certificate of that thumbprint.</summary>
        public static string Sign(string thumbprint, string text)
        {
            var rsa = Certificates.Find(thumbprint).GetRSAPrivateKey()
                      ?? throw new CryptographicException("The certificate " + thumbprint + " has no private key.");
            return Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(text), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        /// <summary>Checks a signature made by <see cref="Sign"/> with the certificate of that thumbprint.</summary>
        /// <exception cref="SecurityException">The signature does not match the text.</exception>
        public static void VerifySignature(string text, string signature, string thumbprint)
        {
            var rsa = Certificates.Find(thumbprint).GetRSAPublicKey();
            if (!rsa.VerifyData(Encoding.UTF8.GetBytes(text), Convert.FromBase64String(signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
            {
                throw new SecurityException("The digital signature does not match the data.");
            }
        }
    }
}
