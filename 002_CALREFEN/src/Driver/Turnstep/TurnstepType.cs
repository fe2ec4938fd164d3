/*
 * Turnstep variants, Turnstep (0) and TurnstepSt (1), which data-contract and XML serializers
 * write as the strings "0" and "1".
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Driver.Turnstep
{
    [DataContract( Name = "TurnstepType" )]
    [XmlRoot( "TurnstepType" )]
    public enum TurnstepType
    {
        [Description( "TurnstepType_Turnstep" )]
        [EnumMember( Value = "0" )]
        [XmlEnum( "0" )]
        Turnstep = 0,

        [Description( "TurnstepType_TurnstepSt" )]
        [EnumMember( Value = "1" )]
        [XmlEnum( "1" )]
        TurnstepSt = 1
    }
}
