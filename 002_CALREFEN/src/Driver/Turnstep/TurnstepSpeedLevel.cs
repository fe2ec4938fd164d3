/*
 * Speed levels from Off (0) to Fast (3), where a higher number means a faster level. Both
 * serializers write the number as a string, "0" to "3", and Description carries a display key.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Driver.Turnstep
{
    [DataContract( Name = "TurnstepSpeedLevel" )]
    [XmlRoot( "TurnstepSpeedLevel" )]
    public enum TurnstepSpeedLevel
    {
        [Description( "TurnstepSpeedLevel_Off" )]
        [EnumMember( Value = "0" )]
        [XmlEnum( "0" )]
        Off = 0,

        [Description( "TurnstepSpeedLevel_Slow" )]
        [EnumMember( Value = "1" )]
        [XmlEnum( "1" )]
        Slow = 1,

        [Description( "TurnstepSpeedLevel_Medium" )]
        [EnumMember( Value = "2" )]
        [XmlEnum( "2" )]
        Medium = 2,

        [Description( "TurnstepSpeedLevel_Fast" )]
        [EnumMember( Value = "3" )]
        [XmlEnum( "3" )]
        Fast = 3
    }
}
