using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace CALREFEN.Math.Calculation
{
    /// <summary>
    /// Annotations that can be shown for a spectrum.
    /// </summary>
    [DataContract( Name = "SpectrumAnnotationFlags" ), XmlRoot( "SpectrumAnnotationFlags" )]
    [Flags]
    public enum SpectrumAnnotationFlags
    {
        /// <summary>
        /// Serialized by member name, not number, so renaming a member breaks stored XML and data
        /// contracts.
        /// </summary>
        [XmlEnum( "None" ), EnumMember( Value = "None" )]
        None = 0,

        [XmlEnum( "Wavelength" ), EnumMember( Value = "Wavelength" )]
        Wavelength = 1,

        [XmlEnum( "Value" ), EnumMember( Value = "Value" )]
        Value = 2,

        [XmlEnum( "Info" ), EnumMember( Value = "Info" )]
        Info = 4,

        /// <summary>
        /// The position bits start at 256, leaving bits 8 to 128 free for more content flags;
        /// content and position flags combine.
        /// </summary>
        [XmlEnum( "OnInput" ), EnumMember( Value = "OnInput" )]
        OnInput = 256,

        [XmlEnum( "OnOutput" ), EnumMember( Value = "OnOutput" )]
        OnOutput = 512,

        [XmlEnum( "Series" ), EnumMember( Value = "Series" )]
        Series = 8,

        [XmlEnum( "PeakModelMarkerList" ), EnumMember( Value = "PeakModelMarkerList" )]
        PeakModelMarkerList = 16,

        [XmlEnum( "AnnotationToPeakModelIsLimitedTo" ), EnumMember( Value = "AnnotationToPeakModelIsLimitedTo" )]
        AnnotationToPeakModelIsLimitedTo = 32,

        // Names the views use for the flags above: the x axis shows wavelengths, the y axis values.
        XAxis = Wavelength,
        YAxis = Value,
        Intensity = Value,
    }
}
