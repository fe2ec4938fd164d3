/*
 * Keeps a single certificate bundle file in a directory repository and answers queries about it by
 * parsing the stored file again on every call. An import is accepted only when the incoming bundle
 * parses and carries a date strictly later than the installed one; its raw bytes then overwrite
 * the old file. Parsing copies each contained file into a NamedByteData collection and rejects
 * bundles whose declared count differs from the files found. Parse and save problems surface as
 * CertificateBundleException, which the query methods log and turn into empty or false results.
 */
using System;
using System.IO;
using System.Linq;

using Ionic.Zip;

using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Repository;
using CALREFEN.Toolkit.Process.Referencing.Certificates.Model;
using CALREFEN.Toolkit.Storage;

namespace CALREFEN.Toolkit.Process.Referencing.Certificates
{
    /// <summary>
    /// Derives from ZipException, so handlers catching that base type also catch bundle errors.
    /// </summary>
    internal class CertificateBundleException : ZipException
    {
        internal CertificateBundleException(string message) : base(message) { }

        internal CertificateBundleException(string message, Exception innerException) : base(message, innerException) { }
    }

    internal class CertificateBundleManagement : ICertificateBundleManagement
    {
        /// <summary>
        /// Name of the one bundle file in the repository; every successful import overwrites it.
        /// </summary>
        private const string CertificateBundleFile = "Certificates.cbfx";
        /// <summary>
        /// Appended to a certificate id to form the entry name searched for, so id "W1" matches the
        /// entry "W1.dat".
        /// </summary>
        private const string CertificateFileExtension = ".dat";

        private readonly IDirectoryRepository _certificateRepository;

        public CertificateBundleManagement(IDirectoryRepository certificateRepository)
        {
            _certificateRepository = certificateRepository;
        }

        public void ImportBundle(NamedByteData data)
        {
            // A missing or unreadable installed bundle stays null here, so the comparison below
            // treats it as dated DateTime.MinValue and the import goes ahead.
            CertificateBundle installedBundle = null;
            try
            {
                installedBundle = ParseBundle(false);
            }
            catch (Exception ex)
            {
                Logger.Warning(ex);
            }

            try
            {
                // Parsing the incoming bytes first means a malformed bundle fails before anything
                // is written to the repository.
                if (!IsNewerVersion(ParseBundle(new MemoryStream(data.Data)), installedBundle))
                {
                    throw new CertificateBundleException("The certificate bundle to import is older than the installed one or the same.");
                }

                _certificateRepository.WriteBytes(CertificateBundleFile, data.Data);
            }
            catch (CertificateBundleException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new CertificateBundleException("Could not save bundle file.", ex);
            }
        }

        /// <summary>
        /// Returns true only when bundle1 is dated strictly later than bundle2; equal dates give
        /// false, and a null bundle2 counts as DateTime.MinValue.
        /// </summary>
        protected static bool IsNewerVersion(CertificateBundle bundle1, CertificateBundle bundle2)
        {
            if (bundle1 == null) throw new ArgumentNullException(nameof(bundle1));

            var date1 = bundle1.Date;
            var date2 = bundle2?.Date ?? DateTime.MinValue;

            return date1.CompareTo(date2) == 1;
        }

        /// <summary>
        /// Returns the installed bundle's version, or an empty string when no bundle file exists or
        /// it cannot be parsed; repository errors raised outside parsing are not caught here.
        /// </summary>
        public string GetBundleVersion()
        {
            try
            {
                return ParseBundle(true)?.Version ?? string.Empty;
            }
            catch (CertificateBundleException ex)
            {
                Logger.Error(ex);
                return string.Empty;
            }
        }

        public bool IsMaximumCertificateAvailable(string certificateId)
        {
            try
            {
                var bundle = ParseBundle(true);
                // True only for exactly one matching entry: no bundle (null compared with 1) and
                // duplicate names both give false.
                return bundle?.CertificateFiles.Count(x => x.Name == certificateId + CertificateFileExtension) == 1;
            }
            catch (CertificateBundleException ex)
            {
                Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the first entry named id plus ".dat", or null when there is no bundle or no
        /// match; parse failures propagate as CertificateBundleException.
        /// </summary>
        public virtual NamedByteData GetCertificate(string certificateId)
        {
            var bundle = ParseBundle(true);
            if (bundle == null)
            {
                return null;
            }

            return bundle.CertificateFiles.FirstOrDefault(x => x.Name == certificateId + CertificateFileExtension);
        }

        /// <summary>
        /// Returns null when the bundle file does not exist; otherwise the stream is disposed as
        /// soon as parsing ends.
        /// </summary>
        protected CertificateBundle ParseBundle(bool checkForUpdate)
        {
            if (!_certificateRepository.ExistsFile(CertificateBundleFile))
            {
                return null;
            }

            using (var stream = _certificateRepository.Read(CertificateBundleFile))
            {
                return ParseBundle(stream);
            }
        }

        protected static CertificateBundle ParseBundle(Stream bundle)
        {
            CertificateBundle result;

            try
            {
                var parsedBundle = Data.v1.CertificateBundleCreator.ParseCertificateBundle(bundle);
                result = new CertificateBundle
                {
                    Count = parsedBundle.Count,
                    Date = parsedBundle.Date,
                    Version = parsedBundle.Version,
                    CertificateFiles = new NamedByteDataCollection()
                };
                // Each parsed entry becomes a NamedByteData with the same name and data, the form
                // the lookups above search by name.
                result.CertificateFiles.AddRange(parsedBundle.CertificateFiles.Select(x => new NamedByteData(x.Name, x.Data)));
            }
            catch (Exception ex)
            {
                // Any parser failure, whatever its type, is reported as a bundle exception that
                // keeps the original as its inner exception.
                throw new CertificateBundleException("The certificate bundle could not be parsed.", ex);
            }

            if (result == null)
            {
                throw new CertificateBundleException("The certificate bundle could not be parsed.");
            }

            // The declared count must equal the files actually read; a header saying 3 with only 2
            // files is rejected.
            if (result.Count != result.CertificateFiles.Count)
            {
                throw new CertificateBundleException("The certificate bundle is inconsistent.");
            }

            return result;
        }
    }
}
