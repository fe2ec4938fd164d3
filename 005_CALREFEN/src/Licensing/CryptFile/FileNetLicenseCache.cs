using System;
using System.IO;
using System.Runtime.Serialization;
using System.Collections.Generic;
using CALREFEN.Common.Data;
using CALREFEN.Common.IO;

namespace CALREFEN.Licensing.CryptFile
{
    /// <summary>
    /// Features cached from a license service.
    /// </summary>
    [DataContract(Name = "FileNetLicenseCache", Namespace = "http://schemas.datacontract.org/2004/07/CALREFEN.Common.Licensing")]
    public class FileNetLicenseCache
    {
        #region public properties

        /// <summary>
        /// Cache format signature; identifies the version of the cache
        /// </summary>
        [DataMember(Name="Signature")]
        public string Signature { get; set; }
        
        /// <summary>
        /// Unique device ID or processor ID.
        /// </summary>
        [DataMember(Name = "Identifier")]
        public string Identifier { get; set; }

        /// <summary>
        /// Product name.
        /// </summary>
        [DataMember (Name = "Product")]
        public string Product { get; set; }

        /// <summary>
        /// List of features known/issued by a license service.
        /// </summary>
        [DataMember(Name = "Features")]
        public List<string> Features { get; set; }
        #endregion public properties

        #region ctor

        /// <summary>
        /// Create a new <see cref="FileNetLicenseCache"/> instance for license file handling.
        /// </summary>
        public FileNetLicenseCache()
        {
            Features = new List<string>();
        }
        #endregion ctor

        #region public methods

        /// <summary>
        /// This one shared crypto instance serves all load and save calls.
        /// </summary>
        protected static readonly EncryptDecryptData Crypto = new EncryptDecryptData();

        /// <summary>
        /// Loads license cache from file and decrypts it.
        /// </summary>
        /// <param name="filename">Name of cache file.</param>
        /// <returns>An instance of a <see cref="FileNetLicenseCache"/>.</returns>
        public static FileNetLicenseCache LoadFromEncryptedFile(string filename)
        {
            // The file is decrypted as a whole and must hold a DataContract XML of this type. A
            // wrong key or corrupt data makes the decrypt or ReadObject throw.
            byte[] encBuffer = CalrefenFile.ReadAllBytes(filename);
            byte[] xmlBuffer = Crypto.DecryptData(encBuffer);

            DataContractSerializer dcs = new DataContractSerializer(typeof(FileNetLicenseCache));

            using (MemoryStream ms = new MemoryStream(xmlBuffer))
            {
                FileNetLicenseCache instance = (FileNetLicenseCache)dcs.ReadObject(ms);

                return instance;
            }
        }

        /// <summary>
        /// Serializes instance to XML data.
        /// </summary>
        /// <returns>XML data block.</returns>
        public byte[] GetXmlData()
        {
            DataContractSerializer dcs = new DataContractSerializer(typeof(FileNetLicenseCache));

            using (MemoryStream ms = new MemoryStream())
            {
                dcs.WriteObject(ms, this);

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Serializes and encrypts instance; write it to file.
        /// </summary>
        /// <param name="filename">Cache filename.</param>
        public void SaveEncryptedFile(string filename)
        {
            var bytes = GetXmlData();
            byte[] encBuffer = Crypto.EncryptData(bytes);

            CalrefenFile.WriteAllBytes(filename, encBuffer);
        }
        #endregion public methods

        /// <summary>
        /// Creates a new instance of this class and read the feature information from licensed file.
        /// </summary>
        /// <param name="file">Name (incl. path) of the License file to be read.</param>
        /// <returns>a instance of this class</returns>
        public static FileNetLicenseCache CreateFromLicenseFile(string file)
        {
            string[] lines = CalrefenFile.ReadAllLines(file);

            var instance = new FileNetLicenseCache();
            int lc = 0;

            foreach(var item in lines)
            {
                lc++;

                var line = item.Trim();

                if (line.Length == 0 || line.StartsWith(";"))
                    continue;

                var split = line.Split('|');

                if (split.Length != 2)
                    throw new Exception($"Invalid entry in line {lc} of license file: '{line}'");

                var featureName = split[0].Trim();
                var version = split[1].Trim();

                LicenseFeature lf = new LicenseFeature(featureName, version);
                // The feature is stored in the same "name|version" text form, after LicenseFeature
                // has built it from the two parts.
                instance.Features.Add(lf.Name + "|" + lf.Version);
            }

            return instance;
        }

        /// <summary>
        /// Inspects the signature for version; 1 is old version.
        /// </summary>
        /// <returns>As it has been parsed from the signature.</returns>
        public int GetVersion()
        {
            // The signature is expected as two space-separated parts, like "Version 1", and the
            // number follows the space.
            var split = Signature?.Split(' ');

            if (split != null && split.Length == 2)
            {
                var ver = 1;

                if (int.TryParse(split[1], out ver))
                    return ver;
            }

            // A missing signature, one without exactly two parts, or a non-numeric second part all
            // count as version 2.
            return 2;   // Unversioned files are versioned as Version 2.
        }

        /// <summary>
        /// Sets new current file version
        /// </summary>
        /// <param name="version">Currently supported file version numbers are 1 and 2</param>
        public static void SetVersion(int version)
        {
            // Only 1 and 2 are accepted. This changes CurrentSignature for every later use in the
            // process.
            if (version is > 0 and < 3)
            {
                CurrentSignature = "Version " + version;
            }
            else
            {
                throw new NotSupportedException("Only version 1 and 2 are supported.");
            }
        }

        // Some initial default value (version 1)
        public static string CurrentSignature = "Version 1";

        /// <summary>
        /// This is a debug helper function. It creates a human readable text of license information.
        /// </summary>
        /// <returns>FileNetLicenseCache Instance as string</returns>
        public override string ToString()
        {
            var result = string.Empty;

            result += $"Signature: {Signature}\n" +
                      $"Identifier: {Identifier}\n" +
                      $"Product: {Product}\n";
            result += "Features:\n";

            foreach (var f in Features)
                result += f + "\n";
            return result;
        }
    }
}
