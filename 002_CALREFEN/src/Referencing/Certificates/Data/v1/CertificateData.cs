using System.Runtime.Serialization;

namespace CALREFEN.Referencing.Certificates.Data.v1
{
    /// <summary>
    /// One certificate file of a bundle: its file name and its contents.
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
        /// The data of the certificate
        /// </summary>
        [DataMember(Name = "Data")]
        public byte[] Data { get; set; }

        public CertificateData()
        {
        }

        public CertificateData(string name, byte[] data)
        {
            Name = name;
            Data = data;
        }
    }
}
