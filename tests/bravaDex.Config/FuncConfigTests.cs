namespace Tests
{
    using System;
    using System.Linq;
    using System.Security;
    using System.Security.Cryptography;
    using System.Security.Cryptography.Pkcs;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using bravaDex.Config;
    using Historian.CBE;
    using Xunit;

    /// <summary>
    /// A self-signed certificate with its private key in the current user's My store for the tests of
    /// this class, removed afterwards. Mono keeps a stored certificate's private key in the key
    /// container named by the certificate's hash (the one certmgr -importKey fills).
    /// </summary>
    public sealed class StoredCertificate : IDisposable
    {
        private readonly CspParameters keyContainer;

        public X509Certificate2 Certificate { get; }

        public StoredCertificate()
        {
            var key = new RSACryptoServiceProvider(2048);
            // Valid from a day before to a day after now, so the certificate is current whenever
            // the tests run.
            var raw = new Mono.Security.X509.X509CertificateBuilder(3)
            {
                SerialNumber = Guid.NewGuid().ToByteArray(),
                IssuerName = "CN=Tests.bravaDex.Config",
                SubjectName = "CN=Tests.bravaDex.Config",
                NotBefore = DateTime.UtcNow.AddDays(-1),
                NotAfter = DateTime.UtcNow.AddDays(1),
                SubjectPublicKey = key,
                Hash = "SHA256",
            }.Sign(key);
            // The container name is the certificate hash as upper-case hex without dashes, for
            // example bytes 0A 1B give "0A1B".
            keyContainer = new CspParameters { KeyContainerName = BitConverter.ToString(new Mono.Security.X509.X509Certificate(raw).Hash).Replace("-", "") };
            using (var stored = new RSACryptoServiceProvider(keyContainer))
            {
                stored.ImportParameters(key.ExportParameters(true));
                // The key is kept in the container after this object is disposed, so later signing
                // and decrypting find it.
                stored.PersistKeyInCsp = true;
            }

            Certificate = new X509Certificate2(raw);
            // The test certificate must differ from the default one, or the default-certificate
            // test below could pass by signing with it.
            Assert.NotEqual(FuncConfig.DefaultDigitalSignatureThumbprint, Certificate.Thumbprint);
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(Certificate);
            }
        }

        public void Dispose()
        {
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Remove(Certificate);
            }

            // Turning persistence off before Clear deletes the key container.
            using (var stored = new RSACryptoServiceProvider(keyContainer) { PersistKeyInCsp = false })
            {
                stored.Clear();
            }
        }
    }

    public class FuncConfigTests : IClassFixture<StoredCertificate>
    {
        private readonly string thumbprint;

        /// <summary>
        /// As a class fixture, one stored certificate is shared by every test in this class.
        /// </summary>
        public FuncConfigTests(StoredCertificate stored) => thumbprint = stored.Certificate.Thumbprint;

        private static AccessibleURLs TwoHosts()
        {
            var hosts = new AccessibleURLs();
            hosts.AddURLs(new AccessibleURL { URL = "https://one.example", Location = "Common", AccessMandatory = true },
                          new AccessibleURL { URL = "https://two.example", Location = "Europe" });
            return hosts;
        }

        [Fact]
        public void SignedListRoundTripsAndVerifies()
        {
            // false skips the check inside DeSerialize. The next line verifies against this test's
            // certificate instead.
            var config = FuncConfig.DeSerialize(FuncConfig.Serialize(TwoHosts(), thumbprint), false);

            DigitalSignature.VerifySignature(config.Data, config.DetachedSignature, thumbprint);
            Assert.Equal(TwoHosts().URLs, FuncConfig.DeserializeAllowedHosts(config).URLs);
        }

        [Fact]
        public void ChangedDataFailsVerification()
        {
            var config = FuncConfig.DeSerialize(FuncConfig.Serialize(TwoHosts(), thumbprint), false);
            // Changing one host after signing must break the signature.
            config.Data = config.Data.Replace("two.example", "evil.example");

            Assert.Throws<SecurityException>(() => DigitalSignature.VerifySignature(config.Data, config.DetachedSignature, thumbprint));
        }

        [Fact]
        public void DeSerializeWithVerificationChecksTheDefaultCertificateNotTheSigner()
        {
            // No certificate of DefaultDigitalSignatureThumbprint is made here, so the check refuses.
            var json = FuncConfig.Serialize(TwoHosts(), thumbprint);

            Assert.Throws<CryptographicException>(() => FuncConfig.DeSerialize(json, true));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        public void DeSerializeOfNoDataThrows(string serialized)
        {
            // Null and empty input both throw SecurityException.
            Assert.Throws<SecurityException>(() => FuncConfig.DeSerialize(serialized, false));
        }

        [Fact]
        public void AccessibleURLsKeepsOneOfEqualEntriesAndRemoves()
        {
            var hosts = TwoHosts();
            // An entry that differs only in CheckedAndDone counts as equal and is not added again.
            // The same goes for a duplicate inside one AddURLs call.
            hosts.AddURL(new AccessibleURL { URL = "https://one.example", Location = "Common", AccessMandatory = true, CheckedAndDone = true });
            hosts.AddURLs(new AccessibleURL { URL = "https://three.example" }, new AccessibleURL { URL = "https://three.example" });
            Assert.Equal(new[] { "https://one.example", "https://two.example", "https://three.example" }, hosts.URLs.Select(u => u.URL));

            // Removal matches a new instance with the same URL and Location, so entries are
            // compared by value.
            hosts.RemoveURL(new AccessibleURL { URL = "https://two.example", Location = "Europe" });
            Assert.Equal(new[] { "https://one.example", "https://three.example" }, hosts.URLs.Select(u => u.URL));
        }

        [Fact]
        public void EncryptTakesTextOfAnyLengthForTheCertificateHolder()
        {
            // 20000 characters exercise long input. The trailing "é" takes two bytes in UTF-8,
            // which the decoded text must keep.
            var text = new string('r', 20000) + "é";
            var envelope = new EnvelopedCms();
            envelope.Decode(Convert.FromBase64String(CertificateBasedEncryption.Encrypt(thumbprint, text)));
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                // Decrypt needs the private key from the store, so only the certificate holder
                // gets the text back.
                envelope.Decrypt(store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false));
            }

            Assert.Equal(text, Encoding.UTF8.GetString(envelope.ContentInfo.Content));
        }
    }
}
