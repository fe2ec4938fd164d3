using CALREFEN.Common;
using CALREFEN.Common.Reflection;
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Contains meta informatin about the encryption of the product.
    /// </summary>
    [DataContract(Name = "ProductEncryptionMetaData")]
    [XmlRoot("ProductEncryptionMetaData")]
    [ReflectionKnownTypeAttribute]
    public class ProductEncryptionMetaData
    {
        /// <summary>
        /// Gets or sets the allowed device serials.
        /// </summary>
        /// <value>The allowed device serials.</value>
        [XmlAttribute("AllowedDeviceSerials")]
        [DataMember]
        public string AllowedDeviceSerials {get; set;}

        /// <summary>
        /// Gets or sets the expiration date of the encrypted product.
        /// </summary>
        /// <value>The expiration date.</value>
        [XmlAttribute("ExpirationDate")]
        [DataMember]
        public DateTime ExpirationDate {get; set;}

        /// <summary>
        /// Both members are a string and a DateTime value, so this member-wise copy is fully
        /// independent of the source.
        /// </summary>
        public object Clone()
        {
            return new ProductEncryptionMetaData
            {
                AllowedDeviceSerials = this.AllowedDeviceSerials,
                ExpirationDate = this.ExpirationDate
            };
        }
    }
}
