/*
 * Buttons that both data-contract and XML serializers write as the strings "0" to "2", each with a
 * Description key. The three Start names are aliases that share those numbers and carry only a
 * Description, with no EnumMember or XmlEnum.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Driver.Turnstep
{
    [DataContract( Name = "TurnstepButton" )]
    [XmlRoot( "TurnstepButton" )]
    public enum TurnstepButton
    {
        [Description( "TurnstepButton_SampleMeasurement" )]
        [EnumMember( Value = "0" )]
        [XmlEnum( "0" )]
        SampleMeasurement = 0,

        [Description( "TurnstepButton_ExternalWhiteReference" )]
        [EnumMember( Value = "1" )]
        [XmlEnum( "1" )]
        ExternalWhiteReference = 1,

        [Description( "TurnstepButton_ExternalBlackReference" )]
        [EnumMember( Value = "2" )]
        [XmlEnum( "2" )]
        ExternalBlackReference = 2,

        // Names the trigger uses for the buttons above.
        [Description( "TurnstepButton_SampleMeasurement" )]
        StartMeasurement = SampleMeasurement,
        /// <summary>
        /// Each alias repeats its button's Description, so a lookup that finds either name for the
        /// same value gets the same key.
        /// </summary>
        [Description( "TurnstepButton_ExternalWhiteReference" )]
        StartWhiteReferenceMeasurement = ExternalWhiteReference,
        [Description( "TurnstepButton_ExternalBlackReference" )]
        StartBlackReferenceMeasurement = ExternalBlackReference
    }
}
