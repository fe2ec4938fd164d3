/*
 * Stores one settings object as plain, unencrypted XML in a repository file, in place of the
 * encrypted store for debug runs.
 */
using System.IO;
using System.Xml.Serialization;
using CALREFEN.Common.Extensions;
using CALREFEN.Toolkit.Storage;

namespace CALREFEN.Toolkit.Authentication
{
    internal class DebugXmlAuthenticationStore<TSettings> : IAuthenticationStore<TSettings> where TSettings : class
    {
        private readonly IDirectoryRepository _repository;
        private readonly string _filename;

        public DebugXmlAuthenticationStore(IDirectoryRepository repository, string filename)
        {
            _repository = repository;
            _filename = filename + ".debug";
        }

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(TSettings));

        /// <summary>
        /// Returns null if the file is absent or the repository gives no stream, which TryLoadStore
        /// treats as no store. Otherwise the stream is copied into a buffer sized by its Length and
        /// closed, then deserialized from memory.
        /// </summary>
        public TSettings Load()
        {
            if (!_repository.ExistsFile(_filename))
            {
                return null;
            }

            byte[] content;

            using (var stream = _repository.Read(_filename))
            {
                if (stream == null)
                {
                    return null;
                }

                content = new byte[stream.Length];

                stream.Read(content, 0, content.Length);
            }

            return Serializer.Deserialize<TSettings>(new MemoryStream(content));
        }

        public void Save(TSettings settings)
        {
            using (var stream = _repository.Write(_filename))
            {
                Serializer.Serialize(stream, settings);
            }
        }

        /// <summary>
        /// Checks existence first, so deleting a missing file does nothing.
        /// </summary>
        public void Delete()
        {
            if (_repository.ExistsFile(_filename))
            {
                _repository.DeleteFile(_filename);
            }
        }
    }
}
