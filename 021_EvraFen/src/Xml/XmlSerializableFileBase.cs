using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace EvraFen.Xml
{
    /// <summary>
    /// Base class for types that are saved to and loaded from an xml file
    /// </summary>
    public abstract class XmlSerializableFileBase<TClassType> where TClassType : XmlSerializableFileBase<TClassType>, new()
    {
        /// <summary>
        /// Save xml file
        /// </summary>
        /// <param name="file">the file name of the xml file</param>
        public void Save(string file)
        {
            var serializer = new XmlSerializer(typeof(TClassType));

            // FileMode.Create replaces the contents of any existing file.
            using (var fileStream = new FileStream(file, FileMode.Create))
            {
                using (StreamWriter writer = new StreamWriter(fileStream, Encoding.UTF8))
                {
                    // Derived types may override GetInstanceToSave to serialize a different
                    // instance than this one.
                    var saveInstance = GetInstanceToSave();

                    serializer.Serialize(writer, saveInstance);
                    writer.Flush();
                    fileStream.Flush();
                }
            }
        }

        protected virtual TClassType GetInstanceToSave()
        {
            return this as TClassType;
        }

        /// <summary>
        /// Load xml configuration file.
        /// </summary>
        /// <param name="file">the file name</param>
        /// <returns>a new instance of the XmlSerializableFileBase derived class</returns>
        public static TClassType Load(string file)
        {
            // XmlSerializer needs a public parameterless constructor, which the new() constraint
            // also guarantees.
            var _serializer = new XmlSerializer(typeof(TClassType));

            using (var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                var loadedInstance = _serializer.Deserialize(fileStream) as TClassType;

                // The hook runs on a new, otherwise unused instance and receives the deserialized
                // one; its return value is what Load returns.
                return new TClassType().UpdateLoadedInstance(loadedInstance);
            }
        }

        /// <summary>
        /// By default the deserialized instance is returned unchanged.
        /// </summary>
        protected virtual TClassType UpdateLoadedInstance(TClassType instance)
        {
            return instance;
        }
    }
}
