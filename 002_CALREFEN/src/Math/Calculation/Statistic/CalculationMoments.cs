/*
 * Enum choosing when an accumulating statistic is computed, serialized by XML and data contract as
 * "0" or "1", with a localized display text for each member.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

using CALREFEN.Babel;

namespace CALREFEN.Math.Calculation.Statistic
{
    /// <summary>
    /// Moment at which a statistic is calculated.
    /// </summary>
    [DataContract( Name = "CalculationMoments" ), XmlRoot( "CalculationMoments" )]
    public enum CalculationMoments
    {
        /// <summary>
        /// This is the zero value, so an unset field means EndOfCycle.
        /// </summary>
        [XmlEnum( "0" ), EnumMember( Value = "0" )]
        [LocalizedDescription("Product_Calculation_AccumulatingStatisticsCalculation_CalculationMoment_EndOfCycle")]
        EndOfCycle = 0,

        [XmlEnum( "1" ), EnumMember( Value = "1" )]
        [LocalizedDescription("Product_Calculation_AccumulatingStatisticsCalculation_CalculationMoment_Always")]
        Always = 1,
    }
}
