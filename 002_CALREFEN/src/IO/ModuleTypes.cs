/*
 * Module kinds as a data contract; no EnumMember gives a Value, so each member is serialized by
 * its name.
 */
using System.Runtime.Serialization;

namespace CALREFEN.IO
{
    [DataContract]
    public enum ModuleTypes
    {
        [EnumMember]
        MCS,

        [EnumMember]
        MMS,

        [EnumMember]
        MMSUV,

        [EnumMember]
        MMSNIR,

        [EnumMember]
        VISNIR
    }
}
