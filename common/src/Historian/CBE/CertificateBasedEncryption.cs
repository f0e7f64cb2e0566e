namespace Historian.CBE
{
    using System;
    using System.Security.Cryptography.Pkcs;
    using System.Text;

    /// <summary>
    /// Encrypts a text of any length for the holder of a certificate, as a hybrid: CMS enveloped data
    /// (PKCS#7, EnvelopedCms with its default content cipher), where a random symmetric key encrypts the
    /// UTF-8 text and the certificate's RSA public key encrypts that key. Base64 of the encoded CMS out;
    /// the holder reads it back with EnvelopedCms.Decode and Decrypt.
    /// </summary>
    public static class CertificateBasedEncryption
    {
        /// <summary>Encrypts the text for the certificate of that thumbprint (its public key is enough).</summary>
        public static string Encrypt(string thumbprint, string text)
        {
            var envelope = new EnvelopedCms(new ContentInfo(Encoding.UTF8.GetBytes(text)));
            envelope.Encrypt(new CmsRecipient(Certificates.Find(thumbprint)));
            return Convert.ToBase64String(envelope.Encode());
        }
    }
}
