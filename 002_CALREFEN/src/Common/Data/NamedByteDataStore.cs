namespace CALREFEN.Common.Data
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;

    /// <summary>
    /// Class that stores a set of named byte sets.
    /// </summary>
    [Serializable]
    public class NamedByteDataStore
    {
        /// <summary>
        /// Initializes a new instance of type NamedByteDataStore
        /// </summary>
        public NamedByteDataStore()
        {
            this.List = new List<NamedByteData>();
        }

        /// <summary>
        /// gets or sets the list of named byte sets.
        /// </summary>
        public List<NamedByteData> List { get; set; }

        /// <summary>
        /// Retrieves an entry by its name.
        /// </summary>
        /// <param name="name">The name of the entry.</param>
        /// <returns>The entry with the specified name or null if there is no such entry.</returns>
        public NamedByteData this[string name]
        {
            get
            {
                // Lookup calls Equals on each entry's Name, so a null entry name throws; the match
                // is exact and case sensitive.
                return this.List.FirstOrDefault(data => data.Name.Equals(name));
            }
        }

        /// <summary>
        /// Adds the specified data set to this store.
        /// </summary>
        /// <param name="data">The data to add.</param>
        public void Add(NamedByteData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // Names are kept unique in Add, so the indexer always finds at most the one entry
            // added under a name.
            if (this[data.Name] != null)
            {
                throw new ArgumentException(string.Format("Entry with name '{0}' already added.", data.Name));
            }

            this.List.Add(data);
        }

        /// <summary>
        /// Remove an entry with he given name from this store.
        /// </summary>
        /// <param name="name">The name of the entry to remove.</param>
        public void Remove(string name)
        {
            if (this[name] == null)
            {
                return;
            }

            // The entry is looked up a second time and removed by reference.
            this.List.Remove(this[name]);
        }

        /// <summary>
        /// Saves this instance to the specified file path.
        /// </summary>
        /// <param name="fileName">The filename to save the content to.</param>
        public void Save(string fileName)
        {
            var serializer = GetSerializer();

            // open the file to work with
            using (var fs = File.Create(fileName))
            {
                // The whole store, including each entry's byte data, is written as one XML
                // document; a file at the same path is replaced.
                serializer.Serialize(fs, this);
                fs.Flush();
            }
        }

        /// <summary>
        /// Load the content of the stored file and create a NamedByteDataStore
        /// from it.
        /// </summary>
        /// <param name="fileName">The file to load from.</param>
        /// <returns>The NamedByteDataStore from the specified file.</returns>
        public static NamedByteDataStore Load(string fileName)
        {
            var serializer = GetSerializer();

            using (var fs = File.Open(fileName, FileMode.Open, FileAccess.Read))
            {
                // Returns null if the XML root does not deserialize to this type, instead of
                // throwing a cast error.
                return serializer.Deserialize(fs) as NamedByteDataStore;
            }
        }

        private static XmlSerializer GetSerializer()
        {
            // A new serializer per call; XmlSerializer caches the generated type for this
            // constructor overload.
            return new XmlSerializer(typeof(NamedByteDataStore));
        }
    }
}
