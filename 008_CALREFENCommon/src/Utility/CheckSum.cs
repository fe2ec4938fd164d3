/*
 * Computes MD5 digests as 32-character lowercase hexadecimal strings, either of a string's UTF-8
 * bytes or of a file's contents streamed through IO.CalrefenFile.OpenRead.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CALREFEN.Common.Utility
{
    public static class CheckSum
    {
        public static string GetMd5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var inputBytes = Encoding.UTF8.GetBytes(input);
                var hash = md5.ComputeHash(inputBytes);

                var sb = new StringBuilder();
                for (var i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }

        public static string GetMd5HashForFile(string filePath)
        {
            using (var md5 = MD5.Create())
            {
                using (var stream = IO.CalrefenFile.OpenRead(filePath))
                {
                    var hash = md5.ComputeHash(stream);
                    // BitConverter writes uppercase pairs joined by dashes, so the dashes are
                    // stripped and the letters lowered to match the output of GetMd5Hash.
                    return System.BitConverter.ToString(hash).Replace("-", "").ToLower();
                }
            }
        }
    }
}
