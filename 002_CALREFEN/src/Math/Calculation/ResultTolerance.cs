using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Dynamic;

using CALREFEN.Babel;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Math.Calculation
{
    /// <summary>
    /// Resulttolerance enumerator.
    /// </summary>
    [DataContract( Name = "ResultTolerance" ), XmlRoot( "ResultTolerance" )]
    [Flags]
    public enum ResultTolerance
    {
        /// <summary>
        /// No calculation was done or no limits set.
        /// </summary>
        [XmlEnum( "0" ), EnumMember( Value = "0" )]
        [LocalizedDescription("ResultTolerance_None")]
        None = 0,

        /// <summary>
        /// Result is in the hard limits.
        /// </summary>
        [XmlEnum("1"), EnumMember(Value = "1")]
        [LocalizedDescription("ResultTolerance_OK")]
        OK = 1,

        /// <summary>
        /// Upper error 
        /// </summary>
        [XmlEnum( "2" ), EnumMember( Value = "2" )]
        [LocalizedDescription("ResultTolerance_UpperError")]
        UpperError = 2,

        /// <summary>
        /// Lower error  
        /// </summary>
        [XmlEnum( "4" ), EnumMember( Value = "4" )]
        [LocalizedDescription("ResultTolerance_LowerError")]
        LowerError = 4,

        /// <summary>
        /// Upper warning. 
        /// </summary>
        [XmlEnum( "8" ), EnumMember( Value = "8" )]
        [LocalizedDescription("ResultTolerance_UpperWarning")]
        UpperWarning = 8,

        /// <summary>
        /// Lower warnig. 
        /// </summary>
        [XmlEnum( "16" ), EnumMember( Value = "16" )]
        [LocalizedDescription("ResultTolerance_LowerWarning")]
        LowerWarning = 16,

        // Name the views use for a value at its nominal value.
        [LocalizedDescription("ResultTolerance_OK")]
        NominalValue = OK,
    }
}
