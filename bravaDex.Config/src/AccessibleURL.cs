namespace bravaDex.Config
{
    /// <summary>
    /// URL to be checked
    /// </summary>
    public class AccessibleURL : System.IEquatable<AccessibleURL>
    {
        /// <summary>
        /// URL or server that needs to be checked
        /// <remarks>nslookup and ping can be used against the server only</remarks>
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// Where that URL will be used
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// Is accessing this URL mandatory in order for this module to work
        /// </summary>
        public bool AccessMandatory { get; set; }

        /// <summary>
        /// Left out of JSON so run-time progress never enters the signed list. Equals and
        /// GetHashCode ignore it too, so entries differing only in this flag compare equal.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore] public bool CheckedAndDone { get; set; }

        public bool Equals(AccessibleURL other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return URL == other.URL && Location == other.Location && AccessMandatory == other.AccessMandatory;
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

            // Requires an exact type match, so a subclass instance never equals a base instance
            // and equality stays symmetric.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((AccessibleURL)obj);
        }

        public override int GetHashCode()
        {
            // Uses the same three fields as Equals. Since these are settable, changing one while
            // the entry sits in a hash set makes it unfindable.
            return ((URL != null ? URL.GetHashCode() : 0) * 397 ^
                    (Location != null ? Location.GetHashCode() : 0)) * 397 ^
                   AccessMandatory.GetHashCode();
        }

        public static bool operator ==(AccessibleURL left, AccessibleURL right)
        {
            // Static object.Equals handles null on either side before reaching the override above.
            return Equals(left, right);
        }

        public static bool operator !=(AccessibleURL left, AccessibleURL right)
        {
            return !Equals(left, right);
        }
    }
}
