using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Repository;

namespace CALREFEN.Toolkit.Authentication
{
    /// <summary>
    /// Store that writes the serialized settings encrypted; loading decrypts and deserializes.
    /// </summary>
    internal class XmlAuthenticationStore<TSettings> : IAuthenticationStore<TSettings> where TSettings : class
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(TSettings));

        private static readonly EncryptDecryptData Crypto = new EncryptDecryptData();

        private readonly IDirectoryRepository _repository;
        private readonly string _filename;

        public XmlAuthenticationStore(IDirectoryRepository repository, string filename)
        {
            _repository = repository;
            _filename = filename;

            // When the file exists, it is read as plain XML with character checks off and saved
            // again, rewriting it in encrypted form; any failure is ignored and the file stays as
            // it was.
            if (!repository.ExistsFile(filename))
                return;

            // There were issues in the past where illegal characters were stored to the xml file.
            // Try to delete these characters when loading and saving the file to get a clean result.
            // If the file is so broken that we cannot read any more, we just let the file go into the void.
            try
            {
                TSettings settings;
                using (var stream = _repository.Read(filename))
                {
                    var readerSettings = new XmlReaderSettings
                    {
                        CheckCharacters = false,
                        IgnoreWhitespace = true,
                    };
                    settings = (TSettings)Serializer.Deserialize(XmlReader.Create(stream, readerSettings));
                }
                Save(settings);
            }
            catch
            {
                // ignored
            }
        }

        public TSettings Load()
        {
            if (!_repository.ExistsFile(_filename))
                return null;

            var data = _repository.ReadBytes(_filename);
            var decryptedData = Crypto.DecryptData(data);

            // Cut off the data at the first 0x00. There were some AuthenticationStores in the past with this "error".
            decryptedData = decryptedData
                .TakeWhile(x => x != 0)
                .ToArray();

            return Serializer.Deserialize<TSettings>(new MemoryStream(decryptedData));
        }

        public void Save(TSettings settings)
        {
            byte[] serializerData;
            using (var memoryStream = Serializer.Serialize(settings))
                serializerData = memoryStream.ToArray();
            var encryptedData = Crypto.EncryptData(serializerData);
            _repository.WriteBytes(_filename, encryptedData);
        }

        public void Delete()
        {
            if (_repository.ExistsFile(_filename))
                _repository.DeleteFile(_filename);
        }
    }
}
