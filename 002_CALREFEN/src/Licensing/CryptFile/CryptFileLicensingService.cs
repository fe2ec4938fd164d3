using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CALREFEN.Common.Utility;

namespace CALREFEN.Licensing.CryptFile
{
    /// <summary>
    ///     License service that reads its license data from an encrypted file
    /// </summary>
    internal class CryptFileLicensingService : ILicensingService
    {
        /// <summary>
        /// Filled only by the constructor. It stays empty when the file is missing, has an
        /// unsupported version or belongs to another machine, and then no feature is licensed.
        /// </summary>
        private readonly ICollection<LicenseFeature> _features;

        internal CryptFileLicensingService(string filePath)
        {
            _features = new List<LicenseFeature>();
            // A missing file is not an error; the service simply licenses nothing.
            if (!File.Exists(filePath))
                return;

            FileNetLicenseCache cache = FileNetLicenseCache.LoadFromEncryptedFile(filePath);

            int version = cache.GetVersion();
            // Only versions 1 and 2 are accepted; any other value leaves the feature list empty.
            if (version != 1 && version != 2)
                return;

            string identifier = GetSystemIdentifier(version);
            // The stored identifier must equal this machine's identifier for the same version.
            if (!cache.Identifier.Equals(identifier))
                return;

            foreach (var featureStr in cache.Features)
            {
                // Entries are stored as "name|version", as written by
                // FileNetLicenseCache.CreateFromLicenseFile.
                var strParts = featureStr.Split('|');
                _features.Add(new LicenseFeature(strParts[0], strParts[1]));
            }
        }

        public bool IsLicensed(LicenseFeature feature)
        {
            if (feature == null) throw new ArgumentNullException(nameof(feature));
            return _features.Any(x => x == feature);
        }

        /// <summary>
        ///     Get system identifier.
        /// </summary>
        /// <param name="version">Version (1 | 2)</param>
        /// <returns>CPU processor id return when version == 1; otherwise, the volume serial of the operating system disk.</returns>
        internal static string GetSystemIdentifier(int version = 2)
        {
            // Version 2 takes the drive letter from the first character of the system directory;
            // e.g. a system directory on drive C gives 'C'.
            return version == 2 ? FileSystemUtility.GetVolumeSerial(System.Environment.SystemDirectory.ToCharArray()[0])
                : ProcessorInfo.GetProcessorID();
        }
    }
}
