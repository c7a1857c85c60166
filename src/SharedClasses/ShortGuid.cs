/*
 * Wraps a Guid as text that fits in URLs and names. The string is built once in the constructor
 * and returned by Value, ToString and the implicit conversion.
 */
using System;

namespace SharedClasses.Utils
{
    /// <summary>
    /// A Guid written as 22 URL-safe base64 characters.
    /// </summary>
    public struct ShortGuid
    {
        public static readonly ShortGuid Empty = new ShortGuid(Guid.Empty);

        private readonly string value;

        public ShortGuid(Guid guid)
        {
            // The 16 Guid bytes encode to 24 base64 characters ending in "==", and keeping the
            // first 22 drops that padding.
            value = Convert.ToBase64String(guid.ToByteArray()).Replace('/', '_').Replace('+', '-').Substring(0, 22);
        }

        public string Value
        {
            get { return value; }
        }

        public static ShortGuid NewGuid()
        {
            return new ShortGuid(Guid.NewGuid());
        }

        public override string ToString()
        {
            return value;
        }

        public static implicit operator string(ShortGuid shortGuid)
        {
            return shortGuid.value;
        }
    }
}
