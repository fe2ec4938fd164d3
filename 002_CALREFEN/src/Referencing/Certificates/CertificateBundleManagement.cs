using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Repository;
using CALREFEN.Referencing.Certificates.Data.v2;
using CALREFEN.Referencing.Certificates.Exceptions;
using CALREFEN.Referencing.Certificates.Model;

namespace CALREFEN.Referencing.Certificates
{
    /// <summary>
    /// Class CertificateBundleException.
    /// </summary>
    /// <seealso cref="Exception" />
    internal class CertificateBundleException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateBundleException" /> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        internal CertificateBundleException(string message) : base(message)
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateBundleException" /> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The inner exception.</param>
        internal CertificateBundleException(string message, Exception innerException) : base(message, innerException)
        {
            
        }
    }

    /// <summary>
    /// Class CertificateBundleManagement.
    /// Implements the <see cref="CALREFEN.Referencing.Certificates.ICertificateBundleManagement" />
    /// </summary>
    /// <seealso cref="CALREFEN.Referencing.Certificates.ICertificateBundleManagement" />
    internal class CertificateBundleManagement : ICertificateBundleManagement
    {
        /// <summary>
        /// The certificate bundle file
        /// </summary>
        private const string CertificateBundleFile = "Certificates.cbfx";
        /// <summary>
        /// The certificate file extension
        /// </summary>
        private const string CertificateFileExtension = ".dat";

        /// <summary>
        /// The certificate repository
        /// </summary>
        private readonly IDirectoryRepository _certificateRepository;

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateBundleManagement"/> class.
        /// </summary>
        /// <param name="certificateRepository">The certificate repository.</param>
        public CertificateBundleManagement(IDirectoryRepository certificateRepository)
        {
            this._certificateRepository = certificateRepository;
        }

        /// <summary>
        /// Imports the bundle.
        /// </summary>
        /// <param name="data">The data.</param>
        public void ImportBundle(NamedByteData data)
        {
            CertificateBundle currentBundle = null;
            try
            {
                // A broken or unreadable installed bundle must not block an import, so parse
                // errors are only logged and the installed bundle is treated as absent.
                currentBundle = this.ParseBundle(false);

            }
            catch (Exception e)
            {
                Logger.Warning(e);
            }

            try
            {
                var newBundle = ParseBundle(new System.IO.MemoryStream(data.Data), data.Name);
                // Accepts only bundles dated strictly later than the installed one. Without an
                // installed bundle, any date after DateTime.MinValue is accepted.
                if (!IsNewerVersion(newBundle, currentBundle))
                {
                    throw new CertificateBundleException("The certificate bundle to import is older than the installed one or the same.");
                }

                // The raw bytes are written only after the new bundle has been parsed and checked,
                // so an unparsable or inconsistent bundle never replaces the installed file.
                this._certificateRepository.WriteBytes(CertificateBundleFile, data.Data);
            }
            catch (CertificateBundleException)
            {
                // Rethrow as is so the older-bundle and parse messages are not wrapped in the
                // generic save message below.
                throw;
            }
            catch (Exception e)
            {
                throw new CertificateBundleException("Could not save bundle file.", e);
            }
        }

        /// <summary>
        /// Determines whether [is newer version] [the specified bundle1].
        /// </summary>
        /// <param name="bundle1">The bundle1.</param>
        /// <param name="bundle2">The bundle2.</param>
        /// <returns><c>true</c> if [is newer version] [the specified bundle1]; otherwise, <c>false</c>.</returns>
        /// <exception cref="System.ArgumentNullException">bundle1</exception>
        protected static bool IsNewerVersion(CertificateBundle bundle1, CertificateBundle bundle2)
        {
            if (bundle1 == null)
            {
                throw new ArgumentNullException("bundle1");
            }

            var date1 = bundle1.Date;
            // A missing second bundle is treated as DateTime.MinValue, so any real date counts as
            // newer.
            var date2 = bundle2?.Date ?? DateTime.MinValue;
            // CompareTo returns exactly 1 when date1 is later, so equal dates are rejected.
            // Example: the same bundle imported twice gives 0 and fails the import.
            return date1.CompareTo(date2) == 1;
        }

        /// <summary>
        /// Gets the bundle version.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetBundleVersion()
        {
            try
            {
                var bundle = this.ParseBundle(true);
                // An empty string means no bundle is installed, the bundle has no version, or it
                // could not be parsed.
                return bundle?.Version ?? string.Empty;
            }
            catch (CertificateBundleException e)
            {
                Logger.Error(e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Determines whether [is maximum certificate available] [the specified certificate identifier].
        /// </summary>
        /// <param name="certificateId">The certificate identifier.</param>
        /// <param name="lampType">Type of the lamp.</param>
        /// <returns><c>true</c> if [is maximum certificate available] [the specified certificate identifier]; otherwise, <c>false</c>.</returns>
        public bool IsMaximumCertificateAvailable(string certificateId, LampType lampType)
        {
            try
            {
                var bundle = this.ParseBundle(true);
                if (bundle == null ||
                    bundle.CertificateFiles == null)
                {
                    return false;
                }

                // Requires exactly one file named certificateId plus ".dat" for the lamp type. A
                // duplicate name makes the certificate count as unavailable, even though
                // GetCertificate would still return the first match.
                return !bundle.CertificateFiles.ContainsKey(lampType) ? false : bundle.CertificateFiles[lampType].Count(x => x.Name == certificateId + CertificateFileExtension) == 1;
            }
            catch (CertificateBundleException e)
            {
                Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Gets the maximum certificate.
        /// </summary>
        /// <param name="certificateId">The certificate identifier.</param>
        /// <param name="lampType">Type of the lamp.</param>
        /// <returns>NamedByteData.</returns>
        public virtual NamedByteData GetCertificate(string certificateId, LampType lampType)
        {
            // Parse errors are not caught here, unlike the Is... and GetBundleVersion methods, so
            // a CertificateBundleException reaches the caller.
            var bundle = this.ParseBundle(true);

            if (bundle == null ||
                bundle.CertificateFiles == null ||
                !bundle.CertificateFiles.ContainsKey(lampType))
            {
                return null;
            }

            // Returns null when no file has the expected name.
            return bundle.CertificateFiles[lampType].FirstOrDefault(x => x.Name == certificateId + CertificateFileExtension);
        }

        /// <summary>
        /// Parses the bundle.
        /// </summary>
        /// <param name="checkForUpdate">if set to <c>true</c> [check for update].</param>
        /// <returns>CertificateBundle.</returns>
        protected CertificateBundle ParseBundle(bool checkForUpdate)
        {
            // A missing bundle file gives null rather than an error.
            if (!_certificateRepository.ExistsFile(CertificateBundleFile))
            {
                return null;
            }

            using (var bundleStream = this._certificateRepository.Read(CertificateBundleFile))
            {
                return ParseBundle(bundleStream, this._certificateRepository.GetPath(CertificateBundleFile));
            }
        }

        /// <summary>
        /// Parses the bundle.
        /// </summary>
        /// <param name="bundle">The bundle.</param>
        /// <param name="name">The name.</param>
        /// <returns>CertificateBundle.</returns>
        /// <exception cref="CertificateBundleException">
        /// The certificate bundle '{name}' could not be parsed. - bundle
        /// or
        /// The certificate bundle '{name}' could not be parsed. - bundleObject
        /// or
        /// The certificate bundle '{name}' is inconsistent.
        /// </exception>
        protected static CertificateBundle ParseBundle(System.IO.Stream bundle, string name)
        {
            CertificateBundle bundleObject;
            try
            {
                var bundleData = CertificateBundleCreator.ParseCertificateBundle(bundle);

                bundleObject = new CertificateBundle
                {
                    Count = bundleData.Count,
                    Date = bundleData.Date,
                    Version = bundleData.Version,
                    CertificateFiles = new Dictionary<LampType, NamedByteDataCollection>()
                };


                var grouped = bundleData.CertificateFiles.GroupBy(x => x.LampType);
                foreach (var dataGroups in grouped)
                {
                    // Add throws on a repeated key, but GroupBy gives each lamp type only once.
                    bundleObject.CertificateFiles.Add(dataGroups.Key, new NamedByteDataCollection());
                    ((List<NamedByteData>)bundleObject.CertificateFiles[dataGroups.Key]).AddRange(dataGroups.Select(x => new NamedByteData(x.Name, x.Data)));
                }
            }
            catch (Exception e)
            {
                // Any parser failure, including a null result accessed above, is wrapped with the
                // bundle name for the log.
                throw new CertificateBundleException($"The certificate bundle '{name}' could not be parsed.", e);
            }

            if (bundleObject == null)
            {
                throw new CertificateBundleException($"The certificate bundle '{name}' could not be parsed.");
            }

            // Count is compared with the number of lamp-type groups, not the number of files.
            // Example: Count 3 with files for only two lamp types fails as inconsistent.
            if (bundleObject.Count != bundleObject.CertificateFiles.Count)
            {
                throw new CertificateBundleException($"The certificate bundle '{name}' is inconsistent.");
            }

            return bundleObject;
        }
    }
}
