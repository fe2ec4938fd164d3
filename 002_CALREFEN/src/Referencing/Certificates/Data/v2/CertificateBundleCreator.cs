/*
 * Builds and reads version-2 certificate bundles, in which each certificate is tagged with its
 * lamp type. ExportCertificateBundle walks a map from lamp type to certificate paths and first
 * checks that each file can be read as its spectral file type. It then stores the file's name,
 * lamp type and raw bytes in a CertificateBundleData. CreateDataFile serializes that object as
 * UTF-8 XML to a dated .cbfx file, and ParseCertificateBundle reads one back from a stream, both
 * through the contract defined by CertificateBundleData and CertificateData.
 */
using CALREFEN.Common.Utility;
using CALREFEN.IO;
using CALREFEN.Referencing.Certificates.Exceptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace CALREFEN.Referencing.Certificates.Data.v2
{
    public static class CertificateBundleCreator
    {
        public const string BundleFileExtension = ".cbfx";

        public static string ExportCertificateBundle(IDictionary<LampType, IEnumerable<string>> certificateFiles, string directory)
        {
            var utcNow = CalrefenDateTime.UtcNow;

            // Count here is the number of lamp types, not of certificates; for example, two lamp
            // types with three files each give Count 2 but six entries in CertificateFiles.
            var data = new CertificateBundleData(certificateFiles.Count, utcNow, utcNow.ToString("yyyyMMdd"));

            foreach (var keyValuePair in certificateFiles)
            {
                var lampType = keyValuePair.Key;
                var certificates = keyValuePair.Value;

                foreach (var certificate in certificates)
                {
                    var fileName = Path.GetFileName(certificate);

                    // #WI22716 Make sure the certificates are valid and well formed
                    try
                    {
                        // The file is parsed with the persistence chosen from its spectral file
                        // type before it is bundled, so a malformed certificate stops the whole
                        // export instead of being stored.
                        using (var fileIo = certificate.ToSpectralFileType().GetFilePersistence())
                        {
                            fileIo.Filename = certificate;
                            fileIo.Read();
                        }
                    }
                    catch (Exception exception)
                    {
                        // Any read failure is wrapped with the file name and lamp type; no bundle
                        // file exists yet, because it is only written after both loops finish.
                        throw new CertificateParseException(fileName, lampType.ToString(), exception);
                    }

                    // The validated file is reopened and copied byte for byte, so the bundle holds
                    // the original file contents rather than the parsed form.
                    using (var fileStream = File.OpenRead(certificate))
                    {
                        var reader = new BinaryReader(fileStream);
                        var contents = new byte[fileStream.Length];
                        reader.Read(contents, 0, contents.Length);

                        var fl = new CertificateData(fileName, lampType, contents);
                        data.CertificateFiles.Add(fl);
                    }
                }
            }

            var createdBundle = Path.Combine(directory, "Certificates_" + utcNow.ToString("yyyyMMdd") + BundleFileExtension);
            CreateDataFile(data, createdBundle);

            return createdBundle;
        }

        /// <summary>
        /// Disposing the writer flushes and closes the file, so the bundle on disk is complete only
        /// once the using block ends.
        /// </summary>
        private static void CreateDataFile(CertificateBundleData bundleData, string path)
        {
            using (var writer = new XmlTextWriter(path, Encoding.UTF8))
            {
                var serializer = new DataContractSerializer(typeof(CertificateBundleData));
                serializer.WriteObject(writer, bundleData);
            }
        }

        public static CertificateBundleData ParseCertificateBundle(Stream bundle)
        {
            var serializer = new DataContractSerializer(typeof(CertificateBundleData));
            return serializer.ReadObject(bundle) as CertificateBundleData;
        }
    }

    /// <summary>
    /// Serialized root of a bundle; the XML uses the contract names given here, so renaming the C#
    /// properties keeps existing files readable, while changing these names does not.
    /// </summary>
    [DataContract(Name = "CertificateBundle")]
    [KnownType(typeof(CertificateData))]
    [KnownType(typeof(CertificateDataCollection))]
    [global::System.Serializable()]
    public class CertificateBundleData
    {
        [DataMember(Name = "Count")]
        public int Count { get; set; }

        [DataMember(Name = "Date")]
        public DateTime Date { get; set; }

        [DataMember(Name = "Version")]
        public string Version { get; set; }

        /// <summary>
        /// The initializer runs only on construction; DataContractSerializer skips constructors and
        /// initializers, so a parsed bundle without a Certificates element leaves this null.
        /// </summary>
        [DataMember(Name = "Certificates")]
        public CertificateDataCollection CertificateFiles { get; set; } = new CertificateDataCollection();

        public CertificateBundleData()
        {
        }

        public CertificateBundleData(int count, DateTime date, string version)
        {
            Count = count;
            Date = date;
            Version = version;
        }
    }

    /// <summary>
    /// One bundled certificate, holding the file name without its directory, its lamp type, and the
    /// file's raw bytes, which the serializer writes as base64 text.
    /// </summary>
    [DataContract(Name = "Certificate")]
    public class CertificateData
    {
        /// <summary>
        /// The name of the certificate
        /// </summary>
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// The lamp type
        /// </summary>
        [DataMember(Name = "LampType")]
        public LampType LampType { get; set; }

        /// <summary>
        /// The data of the certificate
        /// </summary>
        [DataMember(Name = "Data")]
        public byte[] Data { get; set; }

        public CertificateData()
        {
        }

        public CertificateData(string name, LampType lampType, byte[] data)
        {
            this.Name = name;
            this.LampType = lampType;
            this.Data = data;
        }
    }
}
