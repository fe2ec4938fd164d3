using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using CALREFEN.Common.Serialization;

namespace CALREFEN.Licensing.CryptFile
{
    /// <summary>
    ///     Serializable class to contain FileNet product license information
    /// </summary>
    [DataContract(Name = "FileNetLicenseCache", Namespace = "http://schemas.datacontract.org/2004/07/CALREFEN.Common.Licensing")]
    public class FileNetLicenseCache : SerializableObjectBase<FileNetLicenseCache>
    {
        /// <summary>
        ///     Gets or sets the signature for this file
        /// </summary>
        [DataMember(Name = "Signature")]
        public string Signature { get; set; }

        /// <summary>
        ///     Gets or sets the identifier of the owner of the lisenses (i.e. CPU processor ID | Operating system disk volume serial)
        /// </summary>
        [DataMember(Name = "Identifier")]
        public string Identifier { get; set; }

        /// <summary>
        ///     Gets or sets the product
        /// </summary>
        [DataMember(Name = "Product")]
        public string Product { get; set; }

        /// <summary>
        ///     Gets or sets the list of features for a specified product
        /// </summary>
        [DataMember(Name = "Features")]
        public List<string> Features { get; set; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="FileNetLicenseCache" /> class.
        /// </summary>
        public FileNetLicenseCache()
        {
            Features = new List<string>();
        }

        /// <summary>
        ///     Get namespace of this class for serialization
        /// </summary>
        protected override string XmlNamespace => "http://www.vendor.example/spectral/FileNetLicenseCache/1_0";

        /// <summary>
        ///     Create instance from *.lic file
        /// </summary>
        /// <param name="file">Name of License file</param>
        /// <returns>Return FileNetLicenseCache class instance</returns>
        public static FileNetLicenseCache CreateFromLicenseFile(string file)
        {
            // Blank lines and lines starting with ';' are skipped as comments.
            string[] lines = File.ReadAllLines(file);
            FileNetLicenseCache cache = new FileNetLicenseCache();

            int lineNumber = 0;
            foreach (string srcLine in lines)
            {
                // Skipped lines are counted too, so the number in the error message matches the
                // physical line in the file.
                lineNumber++;
                string line = srcLine.Trim();
                if (line.Length == 0 || line.StartsWith(";"))
                    continue;

                // Exactly one '|' is required. Zero or several separators both throw, and that
                // aborts the whole file.
                string[] fields = line.Split(new[] { '|' });
                if (fields.Length != 2)
                    throw new Exception($"Invalid entry in line {lineNumber} of license file: '{line}'");

                string name = fields[0].Trim();
                string version = fields[1].Trim();

                // Building a LicenseFeature runs VerifyFeature before anything is added to the
                // cache.
                LicenseFeature feature = new LicenseFeature(name, version);
                // The trimmed name and version are rejoined with '|'. CryptFileLicensingService
                // splits on the same character when reading them back.
                cache.Features.Add($"{feature.Name}|{feature.Version}");
            }
            return cache;
        }

        /// <summary>
        ///     Gets the version from a <see cref="FileNetLicenseCache"/> instance (<see cref="Signature" />)
        /// </summary>
        /// <returns>Returns the version. Valid values are: 1 and 2</returns>
        public int GetVersion()
        {
            // SetVersion produces the form "Version N"; e.g. "Version 2" gives 2. Any other number
            // is returned as is, e.g. "Version 7" gives 7, so callers must check the range.
            string[] strs = Signature.Split(' ');
            // A signature without exactly one space, or with a non-numeric second part, counts as
            // version 1.
            if (strs.Length == 2)
            {
                int ver = 1;
                if (int.TryParse(strs[1], out ver))
                {
                    return ver;
                }
            }
            // default if is the version 1 if is not defined in the signature.
            return 1;
        }

        /// <summary>
        ///     Sets the <see cref="CurrentSignature"/> by the specified version.
        /// </summary>
        /// <param name="version">Version (1 | 2)</param>
        /// <exception cref="NotSupportedException">When the version is not supported.</exception>
        public static void SetVersion(int version)
        {
            // Changes only the static CurrentSignature shared by later uses; the Signature of
            // existing instances is not touched.
            if (version == 1 || version == 2)
            {
                CurrentSignature = "Version " + version;
            }
            else
            {
                throw new NotSupportedException("Only version 1 and 2 are supported.");
            }
        }

        /// <summary>
        /// Get a description of the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            string str = string.Empty;
            str += "Signature: " + Signature + "\nIdentifier: " + Identifier + "\nProduct: " + Product + "\n";
            str += "Features:\n";
            foreach (var feature in Features)
            {
                str += feature + "\n";
            }
            return str;
        }

        /// <summary>
        /// Current signature for this class
        /// </summary>
        public static string CurrentSignature = "Version 1";
    }
}
