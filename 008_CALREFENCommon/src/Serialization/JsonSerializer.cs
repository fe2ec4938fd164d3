/*
 * Converts objects to and from JSON with DataContractJsonSerializer, passing the JSON around as
 * UTF-8 decoded strings. The file variants read and write that text through CalrefenFile, using
 * default settings.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using CALREFEN.Common.IO;

namespace CALREFEN.Common.Serialization
{
    public class JsonSerializer
    {
        public static string Serialize<TEntity>(TEntity entity, DataContractJsonSerializerSettings settings = null) where TEntity : class
        {
            using (var mStream = new MemoryStream())
            {
                // Builds the serializer from the runtime type, not TEntity, so members declared on
                // a derived class are written too. Settings may be null to use the defaults.
                var serializer = new DataContractJsonSerializer(entity.GetType(), settings);
                serializer.WriteObject(mStream, entity);
                return Encoding.UTF8.GetString(mStream.ToArray());
            }
        }
        public static void SerializeToFile<TEntity>(string path, TEntity entity) where TEntity : class
        {
            CalrefenFile.WriteAllText(path, Serialize(entity));
        }

        public static TEntity Deserialize<TEntity>(string entity) where TEntity : class, new()
        {
            var serializer = new DataContractJsonSerializer(typeof(TEntity));

            using (var mStream = new MemoryStream(Encoding.UTF8.GetBytes(entity)))
            {
                // Reads with typeof(TEntity), and the as cast yields null if the result is not a
                // TEntity.
                return serializer.ReadObject(mStream) as TEntity;
            }
        }
        public static TEntity DeserializeFromFile<TEntity>(string path) where TEntity : class, new()
        {
            return Deserialize<TEntity>(CalrefenFile.ReadAllText(path));
        }

    }
}
