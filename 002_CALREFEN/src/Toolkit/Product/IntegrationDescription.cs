using System.Runtime.Serialization;
using CALREFEN.Common.Data;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Information for instructing the device how to integrate spectra
    /// </summary>
    [DataContract(Name = "IntegrationDescription")]
    [System.Xml.Serialization.XmlRoot("IntegrationDescription")]
    // ReSharper disable once InconsistentNaming
    public class IntegrationDescription
    {
        /// <summary>
        /// A property collection of available integration options.
        /// </summary>
        [System.Xml.Serialization.XmlArray("Options")]
        [System.Xml.Serialization.XmlArrayItem("Option")]
        [DataMember]
        public PropertyCollection Properties { get; set; }
    }
}
