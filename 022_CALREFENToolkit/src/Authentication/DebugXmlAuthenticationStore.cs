/*
 * Reads and writes the authentication settings as plain indented UTF-8 XML, without encryption, in
 * a file whose name always ends in .debug. Init picks it in debug builds, so debug runs keep their
 * own file beside the one XmlAuthenticationStore writes.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Repository;

namespace CALREFEN.Toolkit.Authentication
{
    internal class DebugXmlAuthenticationStore<TSettings> : IAuthenticationStore<TSettings> where TSettings : class
    {
        /// <summary>
        /// One serializer is built per closed TSettings type and shared by every instance of that
        /// type.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(TSettings));

        private readonly IDirectoryRepository _repository;
        private readonly string _filename;

        public DebugXmlAuthenticationStore(IDirectoryRepository repository, string filename)
        {
            _repository = repository;
            // Authentication_v2.xml becomes Authentication_v2.xml.debug, while a name already
            // ending in .debug is kept as is.
            _filename = filename.EndsWith(".debug") ? filename : (filename + ".debug");
        }

        public TSettings Load()
        {
            // A missing file or a null stream yields null, which TryLoadStore treats as no store.
            if (!_repository.ExistsFile(_filename))
                return null;

            byte[] buffer;
            using (var stream = _repository.Read(_filename))
            {
                if (stream == null)
                    return null;

                buffer = new byte[stream.Length];
                stream.Read(buffer, 0, buffer.Length);
            }

            return Serializer.Deserialize<TSettings>(new MemoryStream(buffer));
        }

        public void Save(TSettings settings)
        {
            // Entitize writes newlines inside text as character entities, so they come back
            // unchanged when the file is read.
            using (var stream = _repository.Write(_filename))
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings
            {
                Indent = true,
                NewLineHandling = NewLineHandling.Entitize,
                Encoding = Encoding.UTF8
            }))
                Serializer.Serialize(writer, settings);
        }

        public void Delete()
        {
            // Deletes only an existing file, so a second call does nothing.
            if (_repository.ExistsFile(_filename))
                _repository.DeleteFile(_filename);
        }
    }
}
