namespace ElleLix.Historian.InTouchTagImport
{
    using System;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// Readers of the fields of a tag record and parsers of command line and file values.
    /// </summary>
    internal static class Extensions
    {
        /// <summary>
        /// Reads a text field of length bytes (one byte a character, ANSI), up to its first NUL.
        /// </summary>
        internal static string GetString(this byte[] buffer, int startIndex, int length)
        {
            var text = Encoding.Default.GetString(buffer, startIndex, Math.Min(length, buffer.Length - startIndex));
            var end = text.IndexOf('\0');
            return end < 0 ? text : text.Substring(0, end);
        }

        /// <summary>
        /// Reads a field of the given type at startIndex (little-endian; Char is one byte; an
        /// integer field shorter than four bytes reads only its length) and converts it to T.
        /// </summary>
        internal static T GetData<T>(this byte[] buffer, TypeCode type, int startIndex, int length = 0)
        {
            object value;
            switch (type)
            {
                case TypeCode.String:
                    value = buffer.GetString(startIndex, length);
                    break;
                case TypeCode.Char:
                    value = buffer[startIndex];
                    break;
                case TypeCode.Int16:
                    value = BitConverter.ToInt16(buffer, startIndex);
                    break;
                case TypeCode.Single:
                    value = BitConverter.ToSingle(buffer, startIndex);
                    break;
                default:
                    var integer = 0;
                    for (var i = (length > 0 && length < 4 ? length : 4) - 1; i >= 0; i--)
                    {
                        integer = (integer << 8) | buffer[startIndex + i];
                    }

                    value = integer;
                    break;
            }

            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses the name (or number) of a member of the enum T, case ignored.
        /// </summary>
        internal static bool TryParseEnum<T>(this string value, out T result)
            where T : struct
        {
            return Enum.TryParse(value, true, out result) && Enum.IsDefined(typeof(T), result);
        }

        /// <summary>
        /// Reads true/false, or a number that is true when not 0.
        /// </summary>
        internal static bool ToBoolean(this string value)
        {
            return bool.TryParse(value, out var result) ? result : Convert.ToInt32(value, CultureInfo.InvariantCulture) != 0;
        }
    }
}
