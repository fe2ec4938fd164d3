/*
 * Data contract describing one named IO mapping: its bit address, data type, byte order and tag
 * name. The private setters stop outside code from changing values, while the data contract
 * serializer can still fill them.
 */
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit.ProgrammableIO
{
    [DataContract]
    public class ProgrammableIOInterfaceMapping
    {
        #region Properties

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public int BitAddress { get; private set; }

        [DataMember]
        public ProgrammableIOInterfaceMappingDataType DataType { get; private set; }

        [DataMember]
        public ProgrammableIOInterfaceMappingByteOrder ByteOrder { get; private set; }

        [DataMember]
        public string TagName { get; private set; }

        #endregion Properties
    }
}
