/*
 * Holds a file's bytes with a name, version and file type, and fingerprints the bytes as an SHA-1
 * string when constructed. One constructor loads the bytes from disk and the other takes them
 * directly; both end by hashing.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace CALREFEN.Toolkit.Model {
    public class FileData {
        /// <summary>
        /// One static hash instance is shared by every FileData object.
        /// </summary>
        private static readonly HashAlgorithm HashGenerator = SHA1.Create();

        public FileData(String path, int version, GarmerioFileType fileType) {
            if (path == null) {
                throw new ArgumentNullException("path");
            }

            // The path is tried against the current directory first, then against the
            // application's base directory.
            var fullPath = Path.GetFullPath(path);
            if (!File.Exists(fullPath)) {
                fullPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
                if (!File.Exists(fullPath)) {
                    throw new FileNotFoundException("File not found!", path);
                }
            }

            Version = version;

            this.Data = File.ReadAllBytes(fullPath);
            // Only the file name is kept, so "data/a.bin" gives "a.bin".
            Name = Path.GetFileName(fullPath);
            FileType = fileType;

            GenerateHash();
        }

        public FileData(String name, Byte[] data, int version, GarmerioFileType fileType) {
            this.Data = data;
            Name = name;
            Version = version;
            FileType = fileType;

            GenerateHash();
        }


        private void GenerateHash() {
            // A 20-byte SHA-1 digest becomes 59 characters, as uppercase hex pairs joined by
            // dashes like "0A-1B-…".
            Hash = BitConverter.ToString(HashGenerator.ComputeHash(this.Data));
        }

        public Byte[] Data {
            get; private set;
        }

        public String Hash {
            get; private set;
        }

        public String Name {
            get; private set;
        }

        public int Version {
            get; private set;
        }

        public GarmerioFileType FileType {
            get; private set;
        }
    }
}
