/*
 * Gives a class that names itself as TDerivedClass save and load methods backed by
 * DataContractSerializer, covering files, streams, strings, byte arrays and encrypted files. Every
 * path funnels through Save(Stream) or Load(Stream), which rewind a seekable stream and build a
 * fresh serializer with the known types reported by ReflectionCache. FileName holds the path of
 * the last Save(string), SaveEncryptedFile or Load(string), and the parameterless Save reuses it.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using CALREFEN.Common.Data;
using CALREFEN.Common.IO;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Common.Serialization
{
    [Serializable]
    public abstract class SerializableObjectBase<TDerivedClass> where TDerivedClass : SerializableObjectBase<TDerivedClass>
    {
        /// <summary>
        /// Because it is static in a generic class, each TDerivedClass gets its own instance,
        /// shared by all objects of that class.
        /// </summary>
        protected static readonly EncryptDecryptData Crypto = new EncryptDecryptData();
        protected abstract string XmlNamespace { get; }
        public string FileName { get; set; }


        public void Save()
        {
            if (string.IsNullOrEmpty(FileName)) throw new ApplicationException("FileName not set or empty.");
            Save(FileName);
        }

        public void Save(string filename)
        {
            // Make sure the directory structure exists:
            string directory = Path.GetDirectoryName(filename);
            // Path.GetDirectoryName gives an empty string for a bare file name; that case is
            // skipped, so the file is created relative to the current directory.
            if (!String.IsNullOrEmpty(directory) && !Directory.Exists(directory)) Directory.CreateDirectory(directory);

            using (var file = CalrefenFile.Create(filename))
                Save(file);

            // Set only after the write has completed, so a save that throws leaves the previous
            // FileName in place.
            FileName = filename;
        }

        public void SaveEncryptedFile(string filename)
        {
            // The encrypted file holds the same XML bytes that Save(Stream) writes, so
            // LoadFromEncryptedFile reverses it by decrypting and then loading.
            CalrefenFile.WriteAllBytes(filename, Crypto.EncryptData(GetXmlData()));
            FileName = filename;
        }

        public void Save(Stream stream)
        {
            if (stream.CanSeek) stream.Seek(0, SeekOrigin.Begin);
            // Writes from position 0 and leaves the stream open; the caller keeps ownership.
            GetDataContractSerializer().WriteObject(stream, this);
            stream.Flush();
        }

        public string GetXmlString()
        {
            using (var xmlStream = GetXmlStream())
            {
                xmlStream.Seek(0, SeekOrigin.Begin);
                return new StreamReader(xmlStream).ReadToEnd();
            }
        }

        public MemoryStream GetXmlStream()
        {
            var memoryStream = new MemoryStream();

            Save(memoryStream);
            // Rewinds so the returned stream is ready to read; the caller is responsible for
            // disposing it.
            memoryStream.Seek(0, SeekOrigin.Begin);

            return memoryStream;
        }

        public byte[] GetXmlData()
        {
            using (var ms = GetXmlStream())
            {
                var b = new byte[ms.Length];
                // A MemoryStream fills the buffer in one Read, so a single call copies the whole
                // document.
                ms.Read(b, 0, (int)ms.Length);
                return b;
            }
        }

        public static TDerivedClass Load(string filename)
        {
            using (var file = CalrefenFile.OpenRead(filename))
            {
                var result = Load(file);
                result.FileName = filename;
                return result;
            }
        }

        public static TDerivedClass Load(Stream stream)
        {
            if (stream.CanSeek) stream.Seek(0, SeekOrigin.Begin);
            // Reads from the start of a seekable stream and leaves disposal to the caller.
            return (TDerivedClass)GetDataContractSerializer().ReadObject(stream);
        }

        public static TDerivedClass Load(byte[] data)
        {
            return Load(data, 0, data.Length);
        }

        /// <summary>
        /// Reads only count bytes starting at index; for example, index 4 and count 10 cover bytes
        /// 4 to 13.
        /// </summary>
        public static TDerivedClass Load(byte[] data, int index, int count)
        {
            using (var memoryStream = new MemoryStream(data, index, count))
            {
                return Load(memoryStream);
            }
        }

        public static TDerivedClass LoadFromXmlString(string xmlString)
        {
            using (var memoryStream = new MemoryStream(new UTF8Encoding().GetBytes(xmlString)))
            {
                return Load(memoryStream);
            }
        }

        public static TDerivedClass LoadFromEncryptedFile(string filename)
        {
            var encryptedData = CalrefenFile.ReadAllBytes(filename);
            // Unlike Load(string), this leaves FileName unset on the result.
            return Load(Crypto.DecryptData(encryptedData));
        }

        private static DataContractSerializer GetDataContractSerializer()
        {
            // A new serializer is built on every call, so the known types are fetched from
            // ReflectionCache for ReflectionScope.All each time.
            var knownTypes = ReflectionCache.GetKnownTypes(ReflectionScope.All);
            return new DataContractSerializer(typeof(TDerivedClass), knownTypes);
        }
    }
}
