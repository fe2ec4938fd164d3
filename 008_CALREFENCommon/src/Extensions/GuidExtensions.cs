using System;
using System.Security.Cryptography;
using System.Text;

namespace CALREFEN.Common.Extensions
{
    /// <summary>
    /// Extension methods that make Guids.
    /// </summary>
    public static class GuidExtensions
    {
        /// <summary>
        /// A Guid made from the MD5 hash of the text's UTF-8 bytes, so the same text always gives the same Guid.
        /// </summary>
        public static Guid GenerateFromString(this string text)
        {
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)));
            }
        }

        /// <summary>
        /// The same Guid as <see cref="GenerateFromString"/>: the text's hash as a Guid.
        /// </summary>
        public static Guid ToGuidHash(this string text)
        {
            return text.GenerateFromString();
        }

        /// <summary>
        /// Whether the Guid is <see cref="Guid.Empty"/>.
        /// </summary>
        public static bool IsEmpty(this Guid guid)
        {
            return guid == Guid.Empty;
        }
    }
}
