using System;
using System.Security.Cryptography;
using System.Text;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Encrypts the framework's data files (AES-GCM). The result is nonce, tag and cipher text, so
    /// it is always a fixed overhead longer than the data, which block readers rely on.
    /// </summary>
    public class EncryptDecryptData
    {
        private const int NonceSize = 12;
        private const int TagSize = 16;
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes(typeof(EncryptDecryptData).FullName));

        /// <summary>
        /// Encrypts the data with a new random nonce.
        /// </summary>
        public byte[] EncryptData(byte[] data)
        {
            var result = new byte[NonceSize + TagSize + data.Length];
            var nonce = new Span<byte>(result, 0, NonceSize);
            RandomNumberGenerator.Fill(nonce);
            using (var aes = new AesGcm(Key, TagSize))
                aes.Encrypt(nonce, data, new Span<byte>(result, NonceSize + TagSize, data.Length), new Span<byte>(result, NonceSize, TagSize));
            return result;
        }

        /// <summary>
        /// Decrypts data written by EncryptData; throws a CryptographicException when it was
        /// changed or is no such data.
        /// </summary>
        public byte[] DecryptData(byte[] data)
        {
            if (data.Length < NonceSize + TagSize)
                throw new CryptographicException("The data is too short to be encrypted data.");
            var result = new byte[data.Length - NonceSize - TagSize];
            using (var aes = new AesGcm(Key, TagSize))
                aes.Decrypt(new ReadOnlySpan<byte>(data, 0, NonceSize), new ReadOnlySpan<byte>(data, NonceSize + TagSize, result.Length),
                    new ReadOnlySpan<byte>(data, NonceSize, TagSize), result);
            return result;
        }
    }
}
