namespace bravaDex.Config
{
    /// <summary>
    /// Serializable object to store information about the hosts required by aah
    /// <remarks>Implements <see cref="System.IEquatable{T}"/></remarks>
    /// </summary>
    public class FuncConfig : System.IEquatable<FuncConfig>
    {
        /// <summary>
        /// DeSerialize always verifies against this thumbprint, whatever thumbprint Serialize was
        /// given.
        /// </summary>
        public const string DefaultDigitalSignatureThumbprint = "55A62A82A855204581F087C348A2EA6E36458B8A";

        /// <summary>
        /// Serialized data
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// Digital Signature that authenticates that the Data has not been tampered with
        /// </summary>
        public string DetachedSignature { get; set; }

        #region Serialize/Deserialize

        /// <summary>
        /// Re-creates Func config objects from a JSON string
        /// <exception cref="System.Security.SecurityException">If de-serialized data has been tampered with</exception>
        /// </summary>
        /// <param name="serialized">Json data serialized from the Func Configuration module(see <see cref="bravaDex.Config"/>)</param>
        /// <param name="verifySignature">Verify the signature before deserialization</param>
        /// <returns>Configuration data serialized from JSON data</returns>
        /// <exception cref="System.Security.SecurityException"></exception>
        /// <exception cref="System.ArgumentException">If data or signature are null or empty</exception>
        /// <exception cref="System.IO.FileNotFoundException">If data cannot be read</exception>
        public static FuncConfig DeSerialize(string serialized, bool verifySignature)
        {
            // Null and empty input both throw here, before Json.NET is called.
            if (string.IsNullOrEmpty(serialized))
            {
                throw new System.Security.SecurityException("There is no data to de-serialized");
            }

            // Data stays a raw JSON string at this point. The host list is parsed from it
            // separately by DeserializeAllowedHosts.
            var obj = Newtonsoft.Json.JsonConvert.DeserializeObject<FuncConfig>(serialized);

            if (string.IsNullOrEmpty(obj.Data) || !verifySignature)
            {
                return obj;
            }

            // Checks the Data text exactly as stored. Serialize signed that same string, so any
            // reformatting of Data, even whitespace, alters the signed content.
            Historian.CBE.DigitalSignature.VerifySignature(obj.Data, obj.DetachedSignature,
                FuncConfig.DefaultDigitalSignatureThumbprint);
            return obj;
        }

        /// <summary>
        /// Re-create host config objects from a JSON string
        /// </summary>
        /// <param name="serialized">Json data serialized from the Func Configuration module(see <see cref="bravaDex.Config"/>)</param>
        /// <returns>Configuration data serialized from JSON data</returns>
        /// <exception cref="System.Security.SecurityException"></exception>
        public static AccessibleURLs DeserializeAllowedHosts(FuncConfig serialized)
        {
            if (serialized == null)
            {
                throw new System.Security.SecurityException("There is no data to de-serialized");
            }

            // Parses Data as given without checking the signature. Verification happens only in
            // DeSerialize.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<AccessibleURLs>(serialized.Data);
        }

        /// <summary>
        /// Produces a JSON file to be added as trusted config for a network
        /// </summary>
        /// <param name="hosts">Hosts to be trusted</param>
        /// <param name="certificateThumbprint">Signing certificate thumbprint</param>
        /// <returns>String with JSON formatted data</returns>
        public static string Serialize(AccessibleURLs hosts,
            string certificateThumbprint = DefaultDigitalSignatureThumbprint)
        {
            if (hosts == null)
            {
                throw new System.ArgumentNullException(nameof(hosts));
            }

            // Hosts are serialized once, and this exact string is both signed and stored as Data,
            // so the two always match.
            string serializeHosts = Newtonsoft.Json.JsonConvert.SerializeObject(hosts, Newtonsoft.Json.Formatting.Indented);
            string digitalSignature = Historian.CBE.DigitalSignature.Sign(certificateThumbprint, serializeHosts);
            // Data is nested as an escaped JSON string rather than an object, so its text survives
            // the round trip character for character.
            return Newtonsoft.Json.JsonConvert.SerializeObject(new FuncConfig { Data = serializeHosts, DetachedSignature = digitalSignature },
                Newtonsoft.Json.Formatting.Indented);
        }

        #endregion

        //does not care if data has been verified yet
        public bool Equals(FuncConfig other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Plain ordinal comparison of both fields. A null field equals only another null.
            return string.Equals(Data, other.Data) && string.Equals(DetachedSignature, other.DetachedSignature);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((FuncConfig)obj);
        }

        public override int GetHashCode()
        {
            // Uses the same two fields as Equals. Multiplying by 397 keeps swapped values from
            // usually producing the same hash.
            return (Data != null ? Data.GetHashCode() : 0) * 397 ^
                   (DetachedSignature != null ? DetachedSignature.GetHashCode() : 0);
        }
    }
}
