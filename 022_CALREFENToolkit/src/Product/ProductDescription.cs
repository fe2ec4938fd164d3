using CALREFEN.Common;
using CALREFEN.Common.Reflection;
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Contains information about a product
    /// </summary>
    [DataContract(Name = "ProductDescription")]
    [XmlRoot("ProductDescription")]
    [ReflectionKnownTypeAttribute]
    public class ProductDescription : IProductDescription, ICloneable
    {
        /// <summary>
        /// Initializes a new instance of the <seealso cref="ProductDescription"/> class and automatically generates a product id for the product.
        /// </summary>
        public ProductDescription()
        {
            // Every new instance gets a fresh identifier; deserialized instances overwrite it with
            // the stored one.
            ProductID = Guid.NewGuid();
            // Text properties start empty instead of null; MeasurementSystem and SoftwareVersion
            // are left null.
            Name = string.Empty;
            IconName = string.Empty;
            Description = string.Empty;
            Category = string.Empty;
        }

        /// <summary>
        /// Gets or sets the identifier of the product.
        /// </summary>
        /// <value>The product identifier.</value>
        [XmlAttribute("ID")]
        [DataMember]
        public Guid ProductID {get; set;}

        /// <summary>
        /// Gets or sets the name of the product.
        /// </summary>
        /// <value>The product name.</value>
        [XmlAttribute("Name")]
        [DataMember]
        public string Name {get; set;}

        /// <summary>
        /// Gets or sets the category of the product.
        /// </summary>
        /// <value>The product category</value>
        [XmlAttribute("Category")]
        [DataMember]
        public string Category {get; set;}

        /// <summary>
        /// Gets or sets the name of the icon the representes the product.
        /// </summary>
        /// <value>The name of the associated icon.</value>
        [XmlAttribute("Icon")]
        [DataMember]
        public string IconName {get; set;}

        /// <summary>
        /// Gets or sets the description of the product.
        /// </summary>
        /// <value>The product description.</value>
        [XmlAttribute("Description")]
        [DataMember]
        public string Description {get; set;}

        /// <summary>
        /// Gets or sets the measurement system the product is part of.
        /// </summary>
        /// <value>The product's measurement system.</value>
        [XmlAttribute("MeasurementSystemName")]
        [DataMember]
        public string MeasurementSystem {get; set;}

        /// <summary>
        /// Gets or sets the software version of the product, often found on about dialogs.
        /// </summary>
        /// <value>The software version.</value>
        [XmlAttribute("SoftwareVersion")]
        [DataMember]
        public string SoftwareVersion {get; set;}

        /// <summary>
        /// Gets or sets a value indicating whether the product is compatible with the host application.
        /// </summary>
        /// <value><c>true</c> if this instance is compatible; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        [DataMember]
        public bool IsCompatible { get; set; } = true;

        /// <summary>
        /// Gets or sets the reason when the product is not compatible.
        /// </summary>
        /// <value>The incompatiblity message.</value>
        [XmlIgnore]
        [DataMember]
        public string IncompatibilityMessage {get; set;}

        /// <summary>
        /// Gets or sets a value indicating whether the product is encrypted.
        /// </summary>
        /// <value><c>true</c> if this instance is encrypted; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        [DataMember]
        public bool IsEncrypted {get; set;}

        /// <summary>
        /// Gets or sets the encryption information.
        /// </summary>
        /// <value>The encryption information.</value>
        [XmlIgnore]
        [DataMember]
        public ProductEncryptionMetaData EncryptionInfo {get; set;}

        /// <summary>
        /// Gets or sets a value indicating whether an evaluation can be requested for this product.
        /// </summary>
        /// <value><c>true</c> if this instance contains an unencrypted or encrypted product with valid authorization; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        [DataMember]
        public bool CanRequest { get; set; }

        /// <summary>
        /// Gets or sets the reason when evaluation cannot be requested.
        /// </summary>
        /// <value>The message that explains why the product cannot be requested.</value>
        [XmlIgnore]
        [DataMember]
        public string CannotRequestMessage { get; set; }

        /// <summary>
        /// The copy is deep only for EncryptionInfo; strings are immutable, so sharing them is
        /// harmless. New properties must be added here too or clones will lose them.
        /// </summary>
        public object Clone()
        {
            // Properties marked XmlIgnore are copied as well, so a clone keeps the compatibility
            // and request state that XML serialization would drop.
            return new ProductDescription
            {
                ProductID = this.ProductID,
                Name = this.Name,
                IconName = this.IconName,
                Description = this.Description,
                MeasurementSystem = MeasurementSystem,
                Category = this.Category,
                SoftwareVersion = this.SoftwareVersion,
                IsCompatible = this.IsCompatible,
                IncompatibilityMessage = this.IncompatibilityMessage,
                IsEncrypted = this.IsEncrypted,
                EncryptionInfo = this.EncryptionInfo?.Clone() as ProductEncryptionMetaData,
                CanRequest = this.CanRequest,
                CannotRequestMessage = this.CannotRequestMessage
            };
        }
    }
}
