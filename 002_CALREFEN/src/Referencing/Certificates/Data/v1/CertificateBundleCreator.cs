/*
 * Packs a list of certificate files into one XML bundle and reads such bundles back.
 * ExportCertificateBundle copies each file's bytes into a CertificateBundleData stamped with the
 * current UTC time. It then hands that object to CreateDataFile, which serializes it with
 * DataContractSerializer into a dated .cbfx file in the given directory. ParseCertificateBundle
 * reverses that last step from any stream, so export and parse depend on the same
 * CertificateBundleData contract.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using CALREFEN.Common.IO;
using CALREFEN.Common.Utility;

namespace CALREFEN.Referencing.Certificates.Data.v1
{
    /// <summary>
    /// This bundle contains the certificates.
    /// </summary>
    public static class CertificateBundleCreator
    {
        /// <summary>
        /// Extension given to every bundle file written here; the v2 creator uses the same value.
        /// </summary>
        public const string BundleFileExtension = ".cbfx";

        /// <summary>
        /// Exports the certificate bundle.
        /// </summary>
        /// <param name="certificateFiles">The certificate files.</param>
        /// <param name="directory">The directory.</param>
        public static string ExportCertificateBundle(List<string> certificateFiles, string directory)
        {
            var utcNow = CalrefenDateTime.UtcNow;

            // Count is the number of input files and Version is the UTC day formatted as yyyyMMdd,
            // the same stamp later used in the file name.
            var data = new CertificateBundleData(certificateFiles.Count, utcNow, utcNow.ToString("yyyyMMdd"));

            foreach (var file in certificateFiles)
            {
                using (var fileStream = CalrefenFile.OpenRead(file))
                {
                    var reader = new BinaryReader(fileStream);
                    // The buffer is sized to the whole file so its bytes are stored as they are;
                    // only the file name, without its directory, is kept beside them.
                    var contents = new byte[fileStream.Length];
                    reader.Read(contents, 0, contents.Length);

                    var fl = new CertificateData(Path.GetFileName(file), contents);
                    data.CertificateFiles.Add(fl);
                }
            }

            // The name depends only on the UTC day, so a second export into the same directory on
            // the same day targets the same path and replaces that file.
            var createdBundle = Path.Combine(directory, "Certificates_" + utcNow.ToString("yyyyMMdd") + BundleFileExtension);
            CreateDataFile(data, createdBundle);

            return createdBundle;
        }

        /// <summary>
        /// Creates the data file.
        /// </summary>
        /// <param name="bundleData">The bundle data.</param>
        /// <param name="path">The path.</param>
        private static void CreateDataFile(CertificateBundleData bundleData, string path)
        {
            using (var writer = new XmlTextWriter(path, Encoding.UTF8))
            {
                var serializer = new DataContractSerializer(typeof(CertificateBundleData));
                serializer.WriteObject(writer, bundleData);
            }
        }

        /// <summary>
        /// Parses the certificate bundle.
        /// </summary>
        /// <param name="bundle">The bundle.</param>
        /// <returns></returns>
        public static CertificateBundleData ParseCertificateBundle(Stream bundle)
        {
            var serializer = new DataContractSerializer(typeof(CertificateBundleData));
            // The cast yields null rather than an exception when the object read is not a
            // CertificateBundleData.
            return serializer.ReadObject(bundle) as CertificateBundleData;
        }
    }
}
