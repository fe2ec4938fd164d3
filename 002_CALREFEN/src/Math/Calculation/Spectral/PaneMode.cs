using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

using CALREFEN.Babel;

namespace CALREFEN.Math.Calculation.Spectral
{
    /// <summary>
    /// Enum definition for pane mode
    /// </summary>
    [DataContract( Name = "PaneMode" ), XmlRoot( "PaneMode" )]
    public enum PaneMode
    {
        /// <summary>
        /// Double pane
        /// </summary>
        [LocalizedDescription("Double Pane")]
        [XmlEnum( "0" ), EnumMember( Value = "0" )]
        DoublePane = 0,

        /// <summary>
        /// Triple pane
        /// </summary>
        [LocalizedDescription("Triple Pane")]
        [XmlEnum( "1" ), EnumMember( Value = "1" )]
        TriplePane = 1
    }
}
