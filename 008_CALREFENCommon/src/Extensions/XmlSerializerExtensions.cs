using System.IO;
using System.Xml.Serialization;

namespace CALREFEN.Common.Extensions
{
    /// <summary>
    /// Extension methods for the XmlSerializer.
    /// </summary>
    public static class XmlSerializerExtensions
    {
        /// <summary>
        /// Serializes the object into a new memory stream, positioned at its start.
        /// </summary>
        public static MemoryStream Serialize(this XmlSerializer serializer, object obj)
        {
            var stream = new MemoryStream();
            serializer.Serialize(stream, obj);
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Reads an object of type T from the stream.
        /// </summary>
        public static T Deserialize<T>(this XmlSerializer serializer, Stream stream)
        {
            return (T)serializer.Deserialize(stream);
        }
    }
}
