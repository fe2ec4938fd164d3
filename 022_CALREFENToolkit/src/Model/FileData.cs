/*
 * Loads a file's bytes, or takes bytes directly, and records name, version, type and a SHA-1 hash
 * of the content. Both constructors finish by computing the hash, so Hash matches Data as it was
 * at construction.
 */
using System;
using System.IO;
using CALREFEN.Common.IO;
using System.Security.Cryptography;

namespace CALREFEN.Toolkit.Model
{
    public class FileData
    {
        private static readonly HashAlgorithm HashGenerator = SHA1.Create();

        public FileData(string path, int version, GarmerioFileType fileType)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            // The path is tried first against the current directory and then against the
            // application base directory. FileNotFoundException, carrying the path as given, is
            // thrown only if neither exists.
            var fullPath = Path.GetFullPath(path);
            if (!CalrefenFile.Exists(fullPath))
            {
                fullPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
                if (!CalrefenFile.Exists(fullPath))
                {
                    throw new FileNotFoundException("File not found!", path);
                }
            }

            Version = version;
            Data = CalrefenFile.ReadAllBytes(fullPath);
            Name = Path.GetFileName(fullPath);
            FileType = fileType;

            GenerateHash();
        }

        public FileData(string name, byte[] data, int version, GarmerioFileType fileType)
        {
            Data = data;
            Name = name;
            Version = version;
            FileType = fileType;

            GenerateHash();
        }

        public byte[] Data { get; private set; }
        public string Hash { get; private set; }
        public string Name { get; private set; }
        public int Version { get; private set; }
        public GarmerioFileType FileType { get; private set; }

        private void GenerateHash()
        {
            // BitConverter renders the digest as uppercase hex pairs joined by dashes, such as
            // 0A-1F-...
            Hash = BitConverter.ToString(HashGenerator.ComputeHash(Data));
        }
    }
}
