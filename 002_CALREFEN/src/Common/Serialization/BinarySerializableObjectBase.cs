/*
 * Saves an object of a derived type to files, streams or byte arrays with BinaryFormatter, and
 * rebuilds one from them. Save() with no argument reuses FileName, which Save(string) and
 * Load(string) set, so a loaded object can be written back to the path it came from. Save(Stream)
 * and Load(Stream) first seek to the start when the stream allows it, and the byte-array loads go
 * through Load(Stream). LoadFromXmlString reads with DataContractSerializer instead, so it expects
 * a different format from the binary one.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace CALREFEN.Common.Serialization
{
    /// <summary>
    /// The self-referencing constraint lets the static Load methods return the derived type, so a
    /// subclass Foo gets Foo.Load(path) typed as Foo.
    /// </summary>
    [Serializable]
    public abstract class BinarySerializableObjectBase<TDerivedClass> where TDerivedClass : BinarySerializableObjectBase<TDerivedClass>
    {
        /// <summary>
        ///  the filename of the last file that was read or saved. It allows calling Save() without filename as a parameter.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Save data overwriting existing file.
        /// </summary>
        public void Save()
        {
            if (String.IsNullOrEmpty(FileName))
                throw new ApplicationException("FileName not set or empty.");

            Save(FileName);
        }

        public void Save(string filename)
        {
            //create subdirs if they don't exist
            string newDirectory = Path.GetDirectoryName(filename);
            if (!String.IsNullOrEmpty(newDirectory) && !Directory.Exists(newDirectory))
                Directory.CreateDirectory(newDirectory);

            using (var fs = File.Create(filename))
            {
                Save(fs);
            }

            // Set only after the write completes, so a failed save keeps the previous FileName.
            FileName = filename;
        }

        public void Save(Stream stream)
        {
            if (stream.CanSeek) stream.Seek(0, SeekOrigin.Begin);
            BinaryFormatter bformatter = new BinaryFormatter();
            bformatter.Serialize(stream, this);
            stream.Flush();
        }

        public static TDerivedClass Load(string filename)
        {
            using (var fs = File.Open(filename, FileMode.Open, FileAccess.Read))
            {
                TDerivedClass res = Load(fs);
                // Assigned after deserializing, so it replaces any FileName stored in the data
                // with the path actually read.
                res.FileName = filename;
                return res;
            }
        }

        public static TDerivedClass Load(Stream stream)
        {
            if (stream.CanSeek) stream.Seek(0, SeekOrigin.Begin);
            BinaryFormatter bformatter = new BinaryFormatter();
            // A stream holding a different type fails at this cast with InvalidCastException.
            return (TDerivedClass)bformatter.Deserialize(stream);
        }

        public static TDerivedClass Load(byte[] data)
        {
            return Load(data, 0, data.Length);
        }

        public static TDerivedClass Load(byte[] data, int index, int count)
        {
            // Only bytes index through index+count-1 are read, e.g. index 4 and count 10 read
            // bytes 4 to 13.
            using (var ms = new MemoryStream(data, index, count))
            {
                return Load(ms);
            }
        }

        /// <summary>
        /// Create deserialized instance from a string (its UTF-8 bytes are deserialized)
        /// </summary>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        public static TDerivedClass LoadFromXmlString(string xmlString)
        {
            using (var ms = new MemoryStream(new UTF8Encoding().GetBytes(xmlString)))
            {
                return (TDerivedClass)GetDataContractSerializer().ReadObject(ms);
            }
        }

        private static DataContractSerializer GetDataContractSerializer()
        {
            return new DataContractSerializer(typeof(TDerivedClass));
        }
    }
}
