/*
 * Encrypts and decrypts strings and byte arrays with Windows DPAPI in machine scope, and tags each
 * protected string with a version prefix so that Unprotect can pick the matching scheme. Version 1
 * uses one entropy value built from WMI readings of the CPU, BIOS, base board and disk. Version 2
 * draws fresh random entropy on every call and stores it interleaved with the ciphertext. The
 * string methods wrap the byte methods with UTF-8 and Base64 encoding. The byte methods throw
 * unless the calling assembly has the same public key token as this assembly.
 */
namespace Historian.DPAPI
{
    using System.Collections.Generic;
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Management;
    using System.Reflection;
    using System.Security;
    using System.Security.Cryptography;
    using System.Text;

    public static class FingerprintedDataProtector
    {
        /// <summary>
        /// Both prefixes are nine characters long, so EncryptionSchemeHandled can check the length
        /// against PrefixV1 alone.
        /// </summary>
        private const string PrefixV1 = "__DP_V1__";

        private const string PrefixV2 = "__DP_V2__";

        /// <summary>
        /// The string Protect always writes this version, but Unprotect still reads data tagged
        /// with version 1.
        /// </summary>
        private const ushort CurrentVersion = 2;

        /// <summary>
        /// Built once, when the type is initialized, by running all four WMI queries; version 1
        /// calls reuse it. If the hardware readings change, the entropy differs and earlier version
        /// 1 data fails to decrypt.
        /// </summary>
        private static readonly byte[] AdditionalEntropy = HardwareFingerprint;

        /// <summary>
        /// Shared source of the per-call random entropy in ProtectV2.
        /// </summary>
        private static readonly RNGCryptoServiceProvider RngCsp = new RNGCryptoServiceProvider();

        private static readonly UTF8Encoding Encoding = new UTF8Encoding();

        private static byte[] HardwareFingerprint
        {
            get
            {
                // The CPU and BIOS text is the password and the base board and disk text is the
                // salt. PBKDF2 runs with the default 1000 iterations and yields 16 bytes. Even
                // when every WMI value is empty, the salt is "---, ---", which is 8 bytes and
                // meets Rfc2898DeriveBytes' minimum salt length.
                return GetHash(string.Format(CultureInfo.InvariantCulture, "{0}, {1}", CpuId(), BiosId()), string.Format(CultureInfo.InvariantCulture, "{0}, {1}", BaseId(), DiskId()));
            }
        }

        /// <summary>
        /// Checks whether the given encoded string has the prefix '__DP_V1__' or '__DP_V2__'.
        /// </summary>
        /// <param name="encoded">Passed in encoded value.</param>
        /// <returns>Returns true if there is a match. Otherwise false is returned.</returns>
        public static bool EncryptionSchemeHandled(string encoded)
        {
            // Null input, a bare prefix with nothing after it, and unprefixed text all return
            // false.
            return encoded != null
                && encoded.Length > PrefixV1.Length
                && (encoded.StartsWith(PrefixV1, StringComparison.Ordinal) || encoded.StartsWith(PrefixV2, StringComparison.Ordinal));
        }

        /// <summary>
        /// Protects the given data.
        /// </summary>
        /// <param name="data">Data that has to be protected.</param>
        /// <returns>Returns protected data.</returns>
        public static string Protect(string data)
        {
            // The data goes to UTF-8 bytes, then version 2 DPAPI, then Base64, and then gets the
            // prefix. The caller check in the byte overload sees this assembly as the caller, so
            // it passes here.
            return AttachPrefix(Convert.ToBase64String(Protect(Encoding.GetBytes(data), CurrentVersion)), CurrentVersion);
        }

        /// <summary>
        /// Protects the given data with the given version.
        /// </summary>
        /// <param name="data">Data that has to be protected.</param>
        /// <param name="version">Version to be used for protecting</param>
        /// <returns>Returns protected data.</returns>
        public static byte[] Protect(byte[] data, ushort version)
        {
            // Compares the public key token of the immediate calling assembly with this assembly's
            // own token; any mismatch throws before any data is touched.
            if (!Assembly.GetCallingAssembly().GetName().GetPublicKeyToken().SequenceEqual(typeof(FingerprintedDataProtector).Assembly.GetName().GetPublicKeyToken()))
            {
                throw new SecurityException("Can only be used internally");
            }

            switch (version)
            {
                case 1:
                    // Uses the fixed hardware entropy. Because the scope is LocalMachine, any
                    // account on this machine that supplies the same entropy can decrypt.
                    return ProtectedData.Protect(data, AdditionalEntropy, DataProtectionScope.LocalMachine);
                case 2:
                    return ProtectV2(data);
                default:
                    throw new SecurityException("Version " + version + " is not supported");
            }
        }

        /// <summary>
        /// Unprotects the given encoded data.
        /// </summary>
        /// <param name="encoded">Data that has to be unprotected.</param>
        /// <returns>Returns unprotected data.</returns>
        public static string Unprotect(string encoded)
        {
            // Values that are not prefixed are returned as given, so plain stored text reads
            // through unchanged.
            if (!EncryptionSchemeHandled(encoded))
            {
                return encoded;
            }

            var parts = DetachPrefix(encoded);
            // The tuple holds the Base64 payload without its prefix and the version that the
            // prefix names.
            return Encoding.GetString(Unprotect(Convert.FromBase64String(parts.Item1), parts.Item2));
        }

        /// <summary>
        /// Unprotects the given encoded data with the given version.
        /// </summary>
        /// <param name="encoded">Encoded data that has to be unprotected.</param>
        /// <param name="version">Version to be used for unprotecting.</param>
        /// <returns>Returns unprotected data.</returns>
        public static byte[] Unprotect(byte[] encoded, ushort version)
        {
            // Same caller check as in Protect; the string Unprotect always passes it because it
            // calls from this assembly.
            if (!Assembly.GetCallingAssembly().GetName().GetPublicKeyToken().SequenceEqual(typeof(FingerprintedDataProtector).Assembly.GetName().GetPublicKeyToken()))
            {
                throw new SecurityException("Can only be used internally");
            }

            switch (version)
            {
                case 1:
                    return ProtectedData.Unprotect(encoded, AdditionalEntropy, DataProtectionScope.LocalMachine);
                case 2:
                    return UnprotectV2(encoded);
                default:
                    throw new SecurityException("Version " + version + " is not supported");
            }
        }

        private static string AttachPrefix(string encoded, ushort version)
        {
            // Any version other than 1 gets the V2 prefix.
            return version == 1 ? PrefixV1 + encoded : PrefixV2 + encoded;
        }

        private static string BaseId()
        {
            var result = Identifier(
                "Win32_BaseBoard",
                "Model",
                "Manufacturer",
                "Name",
                "SerialNumber");

            // Properties that are missing or unreadable come back as empty strings, so the result
            // always has three dashes.
            return string.Format(CultureInfo.InvariantCulture, "{0}-{1}-{2}-{3}", result["Manufacturer"], result["Model"], result["Name"], result["SerialNumber"]);
        }

        private static string BiosId()
        {
            var result = Identifier(
                "Win32_BIOS",
                "Manufacturer",
                "IdentificationCode");

            return string.Format(CultureInfo.InvariantCulture, "{0}-{1}", result["IdentificationCode"], result["Manufacturer"]);
        }

        private static string CpuId()
        {
            var result = Identifier(
                "Win32_Processor",
                "UniqueId",
                "ProcessorId",
                "Name",
                "Manufacturer",
                "MaxClockSpeed");

            return string.Format(
                CultureInfo.InvariantCulture,
                "{0}-{1}-{2}-{3}-{4}",
                result["Manufacturer"],
                result["Name"],
                result["ProcessorId"],
                result["UniqueId"],
                result["MaxClockSpeed"]);
        }

        /// <summary>
        /// Only reached after EncryptionSchemeHandled has returned true, so the throw is a guard
        /// for direct misuse.
        /// </summary>
        private static Tuple<string, ushort> DetachPrefix(string encoded)
        {
            if (encoded.StartsWith(PrefixV1, StringComparison.Ordinal))
            {
                return Tuple.Create(encoded.Substring(PrefixV1.Length), (ushort)1);
            }

            if (encoded.StartsWith(PrefixV2, StringComparison.Ordinal))
            {
                return Tuple.Create(encoded.Substring(PrefixV2.Length), (ushort)2);
            }

            throw new SecurityException("Invalid encoded string.");
        }

        private static string DiskId()
        {
            var result = Identifier(
                "Win32_DiskDrive",
                "Model",
                "Manufacturer",
                "Signature",
                "TotalHeads");

            return string.Format(CultureInfo.InvariantCulture, "{0}-{1}-{2}-{3}", result["Model"], result["Manufacturer"], result["Signature"], result["TotalHeads"]);
        }

        private static byte[] GetHash(string partOne, string partTwo)
        {
            var arrSalt = new UTF8Encoding().GetBytes(partTwo);
            using (var key = new Rfc2898DeriveBytes(partOne, arrSalt))
            {
                return key.GetBytes(16);
            }
        }

        /// <summary>
        /// Returns one entry for each requested property, filled in advance with empty strings, so
        /// a WMI class with no instances still yields every key. When there are several instances,
        /// for example two disks, each one overwrites the last, so the values from the last
        /// instance read win. A property whose read throws keeps its earlier value.
        /// </summary>
        private static Dictionary<string, string> Identifier(string wmiClass, params string[] wmiProperties)
        {
            var result = new Dictionary<string, string>(wmiProperties.Length);
            foreach (var wmiProperty in wmiProperties)
            {
                result[wmiProperty] = string.Empty;
            }

            using (var managementClass = new ManagementClass(wmiClass))
            {
                foreach (var mo in managementClass.GetInstances().Cast<ManagementObject>())
                {
                    foreach (var wmiProperty in wmiProperties)
                    {
                        try
                        {
                            var value = mo[wmiProperty];
                            result[wmiProperty] = value == null ? string.Empty : value.ToString();
                        }
                        catch (Exception)
                        {
                            // Do not throw an exception if could not retrieve a value. 
                        }
                    }
                }
            }

            return result;
        }

        private static byte[] ProtectV2(byte[] data)
        {
            var entropy = new byte[16];
            // Sixteen random non-zero bytes, new on each call, so protecting the same input twice
            // gives different output.
            RngCsp.GetNonZeroBytes(entropy);

            var encrypted = ProtectedData.Protect(data, entropy, DataProtectionScope.LocalMachine);

            var result = new List<byte>();
            // The first 16 ciphertext bytes are each preceded by one entropy byte, and the
            // remaining ciphertext follows. For example, a 100-byte ciphertext becomes 116 bytes:
            // e0 c0 e1 c1 … e15 c15 c16 … c99. If the ciphertext were shorter than 16 bytes, only
            // that many entropy bytes would be stored.
            for (var i = 0; i < encrypted.Length; i++)
            {
                if (i < entropy.Length)
                {
                    result.Add(entropy[i]);
                    result.Add(encrypted[i]);
                }
                else
                {
                    result.Add(encrypted[i]);
                }
            }

            return result.ToArray();
        }

        private static byte[] UnprotectV2(byte[] encoded)
        {
            var entropy = new List<byte>();
            var data = new List<byte>();
            // Reverses ProtectV2 in pairs. Until 16 entropy bytes are collected, the even index is
            // entropy and the odd index is data; after that, both bytes of each pair are data. For
            // 116 bytes, indices 0 to 31 give 16 entropy and 16 data bytes, and indices 32 to 115
            // give 84 more, for 100 data bytes.
            for (var i = 0; i < encoded.Length; i += 2)
            {
                if (entropy.Count < 16)
                {
                    entropy.Add(encoded[i]);
                    if (i + 1 < encoded.Length)
                    {
                        data.Add(encoded[i + 1]);
                    }
                }
                else
                {
                    data.Add(encoded[i]);
                    if (i + 1 < encoded.Length)
                    {
                        data.Add(encoded[i + 1]);
                    }
                }
            }

            // DPAPI throws a CryptographicException if the entropy or the ciphertext does not
            // match what was protected.
            return ProtectedData.Unprotect(data.ToArray(), entropy.ToArray(), DataProtectionScope.LocalMachine);
        }
    }
}
