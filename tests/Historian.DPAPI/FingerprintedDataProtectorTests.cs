/*
 * Checks FingerprintedDataProtector: a protected string starts with its version marker, hides the
 * text and unprotects back to it, bytes round-trip under versions 1 and 2, text without the marker
 * passes Unprotect unchanged, and version 3 is refused both ways with SecurityException.
 */
namespace Tests
{
    using System.Security;
    using System.Text;
    using Historian.DPAPI;
    using Xunit;

    public class FingerprintedDataProtectorTests
    {
        [Fact]
        public void ProtectedStringUnprotectsToTheText()
        {
            var encoded = FingerprintedDataProtector.Protect("pässwörd;user=x");

            // The string form carries a version 2 marker at its start.
            Assert.StartsWith("__DP_V2__", encoded);
            Assert.DoesNotContain("pässwörd", encoded);
            Assert.Equal("pässwörd;user=x", FingerprintedDataProtector.Unprotect(encoded));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void BytesRoundTripWithEitherVersion(ushort version)
        {
            var data = Encoding.UTF8.GetBytes("a secret of some length, longer than sixteen bytes");

            var encoded = FingerprintedDataProtector.Protect(data, version);

            Assert.NotEqual(data, encoded);
            Assert.Equal(data, FingerprintedDataProtector.Unprotect(encoded, version));
        }

        [Fact]
        public void PlainTextPassesUnprotectUnchanged()
        {
            // Text lacking the marker comes back as is instead of throwing.
            Assert.Equal("plain text", FingerprintedDataProtector.Unprotect("plain text"));
        }

        [Fact]
        public void UnknownVersionIsRefused()
        {
            Assert.Throws<SecurityException>(() => FingerprintedDataProtector.Protect(new byte[] { 1, 2, 3 }, 3));
            Assert.Throws<SecurityException>(() => FingerprintedDataProtector.Unprotect(new byte[] { 1, 2, 3 }, 3));
        }
    }
}
