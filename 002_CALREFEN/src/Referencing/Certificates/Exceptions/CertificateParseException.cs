using System;

namespace CALREFEN.Referencing.Certificates.Exceptions
{
    /// <summary>
    /// Class CertificateParseException.
    /// </summary>
    /// <seealso cref="System.Exception" />
    public class CertificateParseException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateParseException" /> class.
        /// </summary>
        /// <param name="certificateId">The certificate identifier.</param>
        /// <param name="lampType">Type of the lamp.</param>
        /// <param name="innerException">The inner exception.</param>
        public CertificateParseException(string certificateId, string lampType, Exception innerException)
            : base($"Error parsing certificate {certificateId} ({lampType}): {innerException.Message}", innerException)
        { }
    }
}
