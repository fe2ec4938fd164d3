/*
 * Reads and writes objects as XML with XmlSerializer, working with files opened through
 * CalrefenFile or with streams the caller supplies. Every reader turns CheckCharacters off, so
 * characters outside the XML character range do not stop a load, and skips insignificant
 * whitespace. Both file writers indent and entitize newlines in UTF-8. The xmlNameSpace overloads
 * give the serializer that default namespace, so a document should be read with the same namespace
 * it was written with.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.IO;

namespace CALREFEN.Common.Serialization
{
    public static class ObjectSerializer
    {
        public static TType Load<TType>(string filename) where TType : class, new()
        {
            using (var file = CalrefenFile.OpenRead(filename))
            {
                // Rewinds a seekable stream so reading starts at the document's first byte.
                if (file.CanSeek) file.Seek(0, SeekOrigin.Begin);
                
                var serializer = new XmlSerializer(typeof(TType));
                return (TType)serializer.Deserialize(XmlReader.Create(file, new XmlReaderSettings { CheckCharacters = false, IgnoreWhitespace = true }));
            }
        }

        public static TType Load<TType>(string filename, string xmlNameSpace) where TType : class, new()
        {
            using (var file = CalrefenFile.OpenRead(filename))
            {
                if (file.CanSeek) file.Seek(0, SeekOrigin.Begin);
                var serializer = new XmlSerializer(typeof(TType), xmlNameSpace);

                return (TType)serializer.Deserialize(XmlReader.Create(file, new XmlReaderSettings { CheckCharacters = false, IgnoreWhitespace = true }));
            }
        }

        public static TType Load<TType>(Stream stream, string xmlNameSpace) where TType : class, new()
        {
            // The using disposes the caller's stream once loading ends, so the stream cannot be
            // reused afterwards.
            using (stream)
            {
                if (stream.CanSeek) stream.Seek(0, SeekOrigin.Begin);
                var serializer = new XmlSerializer(typeof(TType), xmlNameSpace);
                return (TType)serializer.Deserialize(XmlReader.Create(stream, new XmlReaderSettings { CheckCharacters = false, IgnoreWhitespace = true }));
            }
        }
       
        public static void Save<TType>(TType obj, string filename) where TType : class, new()
        {
            // Entitize writes line breaks inside values as character references, so they come back
            // unchanged on load instead of being normalised.
            var settings = new XmlWriterSettings { Indent = true, NewLineHandling = NewLineHandling.Entitize, Encoding = System.Text.Encoding.UTF8 };
            var serializer = new XmlSerializer(typeof(TType));

            // Writes to the path directly, without CalrefenFile, unlike the namespace overload
            // below.
            using (var writer = XmlWriter.Create(filename, settings))
            {
                serializer.Serialize(writer, obj);
            }
        }

        public static void Save<TType>(TType obj, string filename, string xmlNameSpace) where TType : class, new()
        {
            using (var stream = CalrefenFile.Create(filename))
            {
                if (stream.CanSeek) stream.Seek(0, SeekOrigin.Begin);
                var serializer = new XmlSerializer(typeof(TType), xmlNameSpace);

                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, NewLineHandling = NewLineHandling.Entitize, Encoding = System.Text.Encoding.UTF8 }))
                {
                    serializer.Serialize(writer, obj);
                }

                // Flushes after the XmlWriter has been disposed and has pushed its buffered output
                // into the file stream.
                stream.Flush();
            }
        }

        public static MemoryStream Convert<TType>(TType obj, string xmlNameSpace) where TType : class, new()
        {
            var serializer = new XmlSerializer(typeof(TType), xmlNameSpace);
            return serializer.Serialize(obj);
        }

        /// <summary>
        /// Writes at the stream's current position and leaves the stream open; unlike the loaders
        /// it neither seeks nor disposes.
        /// </summary>
        public static void Save<TType>(Stream stream, TType obj, string xmlNameSpace) where TType : class, new()
        {
            var serializer = new XmlSerializer(typeof(TType), xmlNameSpace);
            serializer.Serialize(stream, obj);
        }
    }
}
