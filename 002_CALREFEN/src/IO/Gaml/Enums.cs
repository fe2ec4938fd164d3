using System.CodeDom.Compiler;

namespace CALREFEN.IO.Gaml
{
	/// <summary>
	/// Represents an interface that can be implemented by type that have parameters to read or write.
	/// </summary>
	public interface IHaveParameters
	{
		/// <summary>
		/// Gets or sets the collection of parameters.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("parameter")]
		[System.Runtime.Serialization.DataMember]
		System.Collections.ObjectModel.ObservableCollection<parameter> parameter { get; set; }
	}

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    public enum versiontype {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("1.00")]
        Item100,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("1.10")]
        Item110,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    public enum technique
    {
        /// <remarks/>
        ATOMIC,
        
        /// <remarks/>
        CHROM,
        
        /// <remarks/>
        FLUOR,
        
        /// <remarks/>
        IR,
        
        /// <remarks/>
        MS,
        
        /// <remarks/>
        NIR,
        
        /// <remarks/>
        NMR,
        
        /// <remarks/>
        PDA,
        
        /// <remarks/>
        PARTICLE,
        
        /// <remarks/>
        POLAR,
        
        /// <remarks/>
        RAMAN,
        
        /// <remarks/>
        THERMAL,
        
        /// <remarks/>
        UNKNOWN,
        
        /// <remarks/>
        UVVIS,
        
        /// <remarks/>
        XRAY,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    public enum valueorder
    {
        /// <remarks/>
        EVEN,
        
        /// <remarks/>
        ORDERED,
        
        /// <remarks/>
        UNSPECIFIED,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    public enum units
    {
        /// <remarks/>
        ABSORBANCE,
        
        /// <remarks/>
        AMPERES,
        
        /// <remarks/>
        ANGSTROMS,
        
        /// <remarks/>
        ATOMICMASSUNITS,
        
        /// <remarks/>
        CALORIES,
        
        /// <remarks/>
        CELSIUS,
        
        /// <remarks/>
        CENTIMETERS,
        
        /// <remarks/>
        DAYS,
        
        /// <remarks/>
        DECIBELS,
        
        /// <remarks/>
        DEGREES,
        
        /// <remarks/>
        ELECTRONVOLTS,
        
        /// <remarks/>
        EMISSION,
        
        /// <remarks/>
        FAHRENHEIT,
        
        /// <remarks/>
        GHERTZ,
        
        /// <remarks/>
        GRAMS,
        
        /// <remarks/>
        HERTZ,
        
        /// <remarks/>
        HOURS,
        
        /// <remarks/>
        JOULES,
        
        /// <remarks/>
        KELVIN,
        
        /// <remarks/>
        KILOCALORIES,
        
        /// <remarks/>
        KILOGRAMS,
        
        /// <remarks/>
        KILOHERTZ,
        
        /// <remarks/>
        KILOMETERS,
        
        /// <remarks/>
        KILOWATTS,
        
        /// <remarks/>
        KUBELKAMUNK,
        
        /// <remarks/>
        LITERS,
        
        /// <remarks/>
        LOGREFLECTANCE,
        
        /// <remarks/>
        MASSCHARGERATIO,
        
        /// <remarks/>
        MEGAHERTZ,
        
        /// <remarks/>
        MEGAWATTS,
        
        /// <remarks/>
        METERS,
        
        /// <remarks/>
        MICROGRAMS,
        
        /// <remarks/>
        MICRONS,
        
        /// <remarks/>
        MICROSECONDS,
        
        /// <remarks/>
        MILLIABSORBANCE,
        
        /// <remarks/>
        MILLIAMPS,
        
        /// <remarks/>
        MILLIGRAMS,
        
        /// <remarks/>
        MILLILITERS,
        
        /// <remarks/>
        MILLIMETERS,
        
        /// <remarks/>
        MILLIMOLAR,
        
        /// <remarks/>
        MILLISECONDS,
        
        /// <remarks/>
        MILLIVOLTS,
        
        /// <remarks/>
        MILLIWATTS,
        
        /// <remarks/>
        MINUTES,
        
        /// <remarks/>
        MOLAR,
        
        /// <remarks/>
        MOLES,
        
        /// <remarks/>
        NANOGRAMS,
        
        /// <remarks/>
        NANOMETERS,
        
        /// <remarks/>
        NANOSECONDS,
        
        /// <remarks/>
        PPB,
        
        /// <remarks/>
        PPM,
        
        /// <remarks/>
        PPT,
        
        /// <remarks/>
        RADIANS,
        
        /// <remarks/>
        RAMANSHIFT,
        
        /// <remarks/>
        REFLECTANCE,
        
        /// <remarks/>
        SECONDS,
        
        /// <remarks/>
        TRANSMISSIONPERCENT,
        
        /// <remarks/>
        TRANSMITTANCE,
        
        /// <remarks/>
        UNKNOWN,
        
        /// <remarks/>
        VOLTS,
        
        /// <remarks/>
        WATTS,
        
        /// <remarks/>
        WAVENUMBER,
        
        /// <remarks/>
        YEARS,
        
        /// <remarks/>
        INCHES,
        
        /// <remarks/>
        MICROABSORBANCE,

        /// <remarks/>
        MICROVOLTS,

        /// <summary>
        /// Percent
        /// </summary>
        PERCENT,

        /// <summary>
        /// Pressure (defined as Pound per square inch)
        /// </summary>
        PSI,

        /// <summary>
        /// Magnetic flux density.
        /// </summary>
        TESLA,
    }
}
