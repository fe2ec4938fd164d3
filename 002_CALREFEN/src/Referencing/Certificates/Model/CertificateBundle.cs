using System;
using System.Collections.Generic;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Referencing.Certificates.Data.v2;

namespace CALREFEN.Referencing.Certificates.Model
{
    /// <summary>
    /// Class CertificateBundle.
    /// </summary>
    public class CertificateBundle
    {
        /// <summary>
        /// Gets or sets the count.
        /// </summary>
        /// <value>The count.</value>
        public int Count { get; set; }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>The date.</value>
        public DateTime Date { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the certificate files.
        /// </summary>
        /// <value>The certificate files.</value>
        public IDictionary<LampType,NamedByteDataCollection> CertificateFiles { get; set; }
    }
}
