/*
 * Enum choosing whether generated random numbers follow a normal or a uniform distribution; XML
 * and data contract serialize it as its integer value.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace CALREFEN.Math.Calculation.BasicMath
{
    /// <summary>
    /// Distribution of generated random numbers.
    /// </summary>
    [DataContract( Name = "RandomNumberDistribution" ), XmlRoot( "RandomNumberDistribution" )]
    public enum RandomNumberDistribution
    {
        [XmlEnum( "0" ), EnumMember( Value = "0" )]
        Normal = 0,

        [XmlEnum( "1" ), EnumMember( Value = "1" )]
        Uniform = 1,
    }
}
