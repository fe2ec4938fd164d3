/*
 * Pairs a device name with the name of that device's active profile, and gathers such entries in a
 * collection serialized under the name DeviceConfigurationList. Both types carry
 * ReflectionKnownType with all-assemblies scope and an empty extra-type array.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Product
{
    [DataContract]
    [ReflectionKnownType(ReflectionScope.AllAssemblies, new System.Type[] { })]
    public class DeviceConfiguration
    {
        #region Properties

        [DataMember]
        public string DeviceName { get; set; }

        [DataMember]
        public string ActiveProfileName { get; set; }

        #endregion Properties
    }

    [CollectionDataContract(Name = "DeviceConfigurationList")]
    [XmlRoot("DeviceConfigurationList")]
    [ReflectionKnownType(ReflectionScope.AllAssemblies, new System.Type[] { })]
    public class DeviceConfigurationList : CALREFEN.Common.Data.ComponentCollection<DeviceConfiguration>
    {
        #region Methods

        public DeviceConfigurationList()
        {
        }

        #endregion Methods
    }
}
