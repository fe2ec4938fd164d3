/*
 * Hashes a string with MD5 and returns the digest as hyphen-separated hex pairs (for example
 * "9A-0B-..."), treating a null string as empty input.
 */
using System.Security.Cryptography;
using System.Text;

namespace CALREFEN.Toolkit.Authentication
{
    public static class AuthenticationHelper
    {
        private static readonly MD5CryptoServiceProvider CryptService = new MD5CryptoServiceProvider();

        public static string ConvertToHash(this string password)
        {
            var passBytes = password != null ? Encoding.Default.GetBytes(password) : new byte[0];
            byte[] hashBytes;
            // The single MD5 instance is shared across callers, so the lock lets only one thread
            // run ComputeHash on it at a time.
            lock (CryptService)
            {
                hashBytes = CryptService.ComputeHash(passBytes);
            }
            return System.BitConverter.ToString(hashBytes);
        }
    }
}
