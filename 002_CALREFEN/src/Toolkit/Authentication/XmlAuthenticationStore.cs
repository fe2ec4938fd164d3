/*
 * Persists one settings object as encrypted XML. Save serializes to memory, encrypts and writes
 * bytes; Load reads, decrypts and deserializes. The serializer and crypto helper are static, so
 * all stores of the same settings type share them.
 */
using System.IO;
using System.Xml.Serialization;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Toolkit.Storage;

namespace CALREFEN.Toolkit.Authentication
{
    internal class XmlAuthenticationStore<TSettings> : IAuthenticationStore<TSettings> where TSettings : class
    {
        private readonly IDirectoryRepository _repository;
        private readonly string _filename;

        /// <summary>
        /// The empty catch swallows any exception from reading or re-saving. Construction therefore
        /// succeeds whether or not the rewrite happened.
        /// </summary>
        public XmlAuthenticationStore(IDirectoryRepository repository, string filename)
        {
            this._repository = repository;
            this._filename = filename;

            // An existing file stored as plain XML is read and saved again in the encrypted format
            if (!repository.ExistsFile(filename))
            {
                return;
            }
            
            try
            {
                TSettings temp;

                using (Stream stream = this._repository.Read(filename))
                {
                    temp = (TSettings)Serializer.Deserialize(stream);
                }

                this.Save(temp);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Static initializers run before the constructor first uses Serializer.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(TSettings));
        private static readonly EncryptDecryptData Crypto = new EncryptDecryptData();

        /// <summary>
        /// Has no existence check. Anything ReadBytes, DecryptData or Deserialize throws reaches
        /// the caller, where TryLoadStore logs it and reports no store.
        /// </summary>
        public TSettings Load()
        {
            byte[] readEncryptedXmlBuffer = this._repository.ReadBytes(this._filename);
            byte[] encodedSettingsBuffer = Crypto.DecryptData(readEncryptedXmlBuffer);
            return Serializer.Deserialize<TSettings>(new MemoryStream(encodedSettingsBuffer));
        }

        public void Save(TSettings settings)
        {
            byte[] buffer;

            using (MemoryStream memoryStream = Serializer.Serialize(settings))
            {
                // ToArray copies only the data actually written, not the whole underlying array.
                buffer = memoryStream.ToArray();
            }

            // Encryption runs after serialization completes, so the file receives the complete
            // buffer in a single WriteBytes call.
            byte[] encodedSettingsBuffer = Crypto.EncryptData(buffer);
            this._repository.WriteBytes(this._filename, encodedSettingsBuffer);
        }

        public void Delete()
        {
            if (this._repository.ExistsFile(this._filename))
            {
                this._repository.DeleteFile(this._filename);
            }
        }
    }
}
