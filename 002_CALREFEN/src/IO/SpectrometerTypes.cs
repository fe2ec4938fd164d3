/*
 * Spectrometer beam types numbered from 1, so the default value 0 names no member.
 */
using System.Runtime.Serialization;

namespace CALREFEN.IO
{
    [DataContract]
    public enum SpectrometerTypes
    {
        [EnumMember]
        SingleBeam = 1,

        [EnumMember]
        DoubleBeam
    }
}
