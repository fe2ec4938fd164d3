namespace CALREFEN.Common.Data
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    using CALREFEN.Common.Utility;

    /// <summary>
    /// A collection of named byte data instances.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "NamedByteDataCollection")]
    [CollectionDataContract]
    public class NamedByteDataCollection : List<NamedByteData>
    {
        /// <summary>
        /// Set by SaveToTemp and cleared by DeleteFromTemp; while set, SaveToTemp reuses the
        /// earlier files instead of writing again.
        /// </summary>
        private string _pathToTemp;

        [XmlIgnore]
        public string Name
        {
            get
            {
                // The collection is named after its first entry, which also serves as the master
                // file for the saved set.
                var result = this.FirstOrDefault();

                return (result == null) ? string.Empty : result.Name;
            }
        }

        [XmlIgnore]
        public virtual bool IsEmpty
        {
            get
            {
                return this.Count <= 0;
            }
        }

        /// <summary>
        /// Loads the specified files.
        /// </summary>
        /// <param name="files">The files.</param>
        /// <param name="compress">if true the file contents are gzip compressed in memory. Defaults to false.</param>
        /// <returns>
        /// The collection of loaded files.
        /// </returns>
        public static NamedByteDataCollection LoadFiles(string[] files, bool compress = false)
        {
            var ndc = new NamedByteDataCollection();
            // A missing or unreadable file throws out of the loading loop and no partial
            // collection is returned.
            ndc.AddRange(files.Select(f => NamedByteData.Load(f, compress)));

            return ndc;
        }

        /// <summary>
        /// Loads the request file itself with all similar files the same directory.
        /// </summary>
        /// <param name="masterFile">The files that is searched in the same directory.</param>
        /// <param name="compress">if true the file contents are gzip compressed in memory. Defaults to false.</param>
        /// <returns>All files in the directory with the same name.</returns>
        public static NamedByteDataCollection LoadSimilarFilesFromDirectory(string masterFile, bool compress = false)
        {
            var rawFilePath = Path.GetFullPath(masterFile);
            if (File.Exists(rawFilePath) == false)
            {
                throw new FileNotFoundException($"Can not load file '{rawFilePath}'. File does not exist.", "file");
            }

            // The master file is listed first so it becomes the first entry and thus the
            // collection name.
            var filesList = new List<string>()
            {
                rawFilePath
            };

            var fileNameWoExt = Path.GetFileNameWithoutExtension(rawFilePath);

            var fileList = Directory.GetFiles(Path.GetDirectoryName(rawFilePath));
            foreach (var file in fileList)
            {
                var fileName = Path.GetFileNameWithoutExtension(Path.GetFullPath(file));

                // if the file name is the same, but it is not the original file we load it into the collection
                if (fileName.Equals(fileNameWoExt) && filesList.Contains(file) == false)
                {
                    filesList.Add(Path.GetFullPath(file));
                }
            }

            // load the found files
            return LoadFiles(filesList.ToArray(), compress);
        }

        /// <summary>
        /// Saves the content of this collection to the specified directory. Creates the directory if it does not exist.
        /// </summary>
        /// <param name="directoryPath">The path to the directory to store the content of this collection.</param>
        /// <returns>Returns the path to the first file of the collection which can be seen as the master file which
        /// represents the whole collection.</returns>
        public string SaveToDirectory(string directoryPath)
        {
            if (this.IsEmpty)
            {
                throw new System.ArgumentException("Can not store the content of this collection. The collection is empty.");
            }

            var path = Path.GetFullPath(directoryPath);
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new System.ArgumentException("No valid path specified.", nameof(directoryPath));
            }

            if (Directory.Exists(path) == false)
            {
                Directory.CreateDirectory(path);
            }

            foreach (var nbd in this)
            {
                // Entries with the same Name overwrite each other in the directory, leaving only
                // the last saved.
                nbd.Save(Path.Combine(path, nbd.Name));
            }

            // Uses the caller's directoryPath, not the full path, so a relative input yields a
            // relative result.
            return Path.Combine(directoryPath, this.First().Name);
        }

        /// <summary>
        /// Saves the content of this collection to the temp directory.
        /// </summary>
        /// <returns>Returns the path to the first file of the collection which can be seen as the master file which
        /// represents the whole collection.</returns>
        public string SaveToTemp()
        {
            if (this.IsEmpty)
            {
                throw new System.ArgumentException("Can not store the content of this collection. The collection is empty.");
            }

            // just create it if it's necessary
            if (this._pathToTemp == null)
            {
                this._pathToTemp = FileSystemUtility.CreateTempDirectory();
                // Later changes to the collection are not written once the temp directory exists;
                // DeleteFromTemp must run first.
                this.SaveToDirectory(this._pathToTemp);
            }

            return Path.Combine(this._pathToTemp, this.First().Name);
        }

        /// <summary>
        /// Deletes the files stored by the call SaveToTemp.
        /// </summary>
        public void DeleteFromTemp()
        {
            if (this._pathToTemp != null)
            {
                // Removes the whole temp directory recursively, including any files added to it by
                // others.
                Directory.Delete(this._pathToTemp, true);
            }

            this._pathToTemp = null;
        }
    }
}
