using System;
using System.Runtime.Serialization;

namespace CALREFEN.Referencing.Certificates.Data.v1
{
    /// <summary>
    /// Data contract for a bundle; the member names here are the element names in the bundle file
    /// and must not change for existing files to load.
    /// </summary>
    [DataContract(Name = "CertificateBundle")]
    [KnownType(typeof(CertificateData))]
    [KnownType(typeof(CertificateDataCollection))]
    [Serializable]
    public class CertificateBundleData
    {
        /// <summary>
        /// Gets or sets the bundle count.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        [DataMember(Name="Count")]
        public int Count { get; set; }

        /// <summary>
        /// Gets or sets the bundle date.
        /// </summary>
        /// <value>
        /// The date.
        /// </value>
        [DataMember(Name = "Date")]
        public DateTime Date { get; set; }

        /// <summary>
        /// Gets or sets the bundle version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        [DataMember(Name = "Version")]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the certificate files.
        /// </summary>
        /// <value>
        /// The certificate files.
        /// </value>
        [DataMember(Name = "Certificates")]
        public CertificateDataCollection CertificateFiles { get; set; } = new CertificateDataCollection();

        /// <summary>
        /// Parameterless constructor for callers that build the bundle by setting properties;
        /// CertificateFiles starts as an empty collection.
        /// </summary>
        public CertificateBundleData()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateBundleData"/> class.
        /// </summary>
        /// <param name="count">The count.</param>
        /// <param name="date">The date.</param>
        /// <param name="version">The version.</param>
        public CertificateBundleData(int count, DateTime date, string version)
        {
            // Version holds the export date text in yyyyMMdd form, as passed by the bundle
            // creator, not a format number.
            this.Count = count;
            this.Date = date;
            this.Version = version;
        }
    }
}
