using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;

namespace CALREFEN.Math.Calculation.Spectral
{
    /// <summary>
    /// Enum definition for Order of derivative calculation
    /// </summary>
    [DataContract( Name = "DerivativeOrder" ), XmlRoot( "DerivativeOrder" )]
    public enum DerivativeOrder
    {
        /// <summary>
        /// I. Derivative
        /// </summary>
        [Description("DerivativeOrder_FirstDerivative")]
        [XmlEnum( "1" ), EnumMember( Value = "1" )]
        FirstDerivative = 1,

        /// <summary>
        /// II. Derivative
        /// </summary>
        [Description("DerivativeOrder_SecondDerivative")]
        [XmlEnum( "2" ), EnumMember( Value = "2" )]
        SecondDerivative = 2,

        /// <summary>
        /// III. Derivative
        /// </summary>
        [Description("DerivativeOrder_ThirdDerivative")]
        [XmlEnum( "3" ), EnumMember( Value = "3" )]
        ThirdDerivative = 3,

        /// <summary>
        /// IV. Derivative
        /// </summary>
        [Description("DerivativeOrder_FourthDerivative")]
        [XmlEnum( "4" ), EnumMember( Value = "4" )]
        FourthDerivative = 4
    }
}
