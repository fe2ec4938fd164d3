using System;
using System.Numerics;
using CALREFEN.Common;
using LiteDB;
using CALREFEN.Common.Data;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Math.Calculation.Film
{
    /// <summary>
    /// The film layer definition.
    /// </summary>
    [Serializable]
    public class FilmLayerDefinition : ICloneable<FilmLayerDefinition>, System.ICloneable
    {

        /// <summary>
        /// The number of peak.
        /// </summary>
        [DataMember(Name = "NumberOfPeak")]
        [XmlAttribute("NumberOfPeak")]
        public int NumberOfPeak { get; set; } = 1;

        /// <summary>
        /// Initializes a new instance of the <see cref="FilmLayerDefinition"/> class.
        /// </summary>
        public FilmLayerDefinition()
        {
            // These defaults apply to any instance made through this constructor, including the
            // one built in Clone, before the copied values overwrite them. Example: a new
            // definition reads input 1 to 200, signal-to-noise 40 and wavelengths 0 to 10000.
            // Nothing here checks that a lower limit stays below its upper limit.
            this.InputLowerLimit = 1;
            this.InputUpperLimit = 200;
            this.InputSignalNoiseBehavior = 40;
            this.LowerWavelengthLimit = 0;
            this.UpperWavelengthLimit = 10000;
        }

        /// <summary>
        /// Unlike the other properties, this has no summary comment and an XML element rather than
        /// an attribute, since it is a complex object. It is left null by the constructor.
        /// </summary>
        [DataMember(Name = "ExampleSpectrum")]
        [XmlElement("ExampleSpectrum")]
        public SpectrumResult ExampleSpectrum { get; set; }

        /// <summary>
        /// Gets or sets the lower wavelength limit.
        /// </summary>
        /// <value>The lower wavelength limit.</value>
        [DataMember(Name = "LowerWavelengthLimit")]
        [XmlAttribute("LowerWavelengthLimit")]
        public double LowerWavelengthLimit { get; set; }

        /// <summary>
        /// Gets or sets the upper wavelength limit.
        /// </summary>
        /// <value>The upper wavelength limit.</value>
        [DataMember(Name = "UpperWavelengthLimit")]
        [XmlAttribute("UpperWavelengthLimit")]
        public double UpperWavelengthLimit { get; set; }

        /// <summary>
        /// Gets or sets the input lower limit.
        /// </summary>
        /// <value>The input lower limit.</value>
        [DataMember(Name = "InputLowerLimit")]
        [XmlAttribute("InputLowerLimit")]
        public double InputLowerLimit { get; set; }

        /// <summary>
        /// Gets or sets the input upper limit.
        /// </summary>
        /// <value>The input upper limit.</value>
        [DataMember(Name = "InputUpperLimit")]
        [XmlAttribute("InputUpperLimit")]
        public double InputUpperLimit { get; set; }

        /// <summary>
        /// Gets or sets the input signal noise behavior.
        /// </summary>
        /// <value>The input signal noise behavior.</value>
        [DataMember(Name = "InputSignalNoiseBehavior")]
        [XmlAttribute("InputSignalNoiseBehavior")]
        public double InputSignalNoiseBehavior { get; set; }

        /// <summary>
        /// The input material file.
        /// </summary>
        [DataMember(Name = "InputMaterialFile")]
        public NamedByteData InputMaterialFile { get; set; }

        /// <summary>
        /// Gets or sets the peak filter.
        /// </summary>
        /// <value>The peak filter.</value>
        [DataMember(Name = "PeakFilter")]
        [XmlAttribute("PeakFilter")]
        public FilmLayerDefinitionPeakFilter PeakFilter { get; set; }

        /// <summary>
        /// The is sum peak.
        /// </summary>
        [DataMember(Name = "IsSumPeak")]
        [XmlAttribute("IsSumPeak")]
        public bool IsSumPeak { get; set; }

        /// <summary>
        /// Clone this instance.
        /// </summary>
        public FilmLayerDefinition Clone()
        {
            // Each property is assigned as is, with no Clone call on ExampleSpectrum,
            // InputMaterialFile or PeakFilter. A new property added to this class is left at its
            // default in copies unless it is also listed here.
            return new FilmLayerDefinition
            {
                ExampleSpectrum = this.ExampleSpectrum,
                LowerWavelengthLimit = this.LowerWavelengthLimit,
                UpperWavelengthLimit = this.UpperWavelengthLimit,
                InputSignalNoiseBehavior = this.InputSignalNoiseBehavior,
                InputUpperLimit = this.InputUpperLimit,
                InputLowerLimit = this.InputLowerLimit,
                InputMaterialFile = this.InputMaterialFile,
                PeakFilter = this.PeakFilter,
                NumberOfPeak = this.NumberOfPeak,
                IsSumPeak = this.IsSumPeak
            };
        }

        /// <summary>
        /// The untyped interface call forwards to the typed Clone, so both paths give the same
        /// copy.
        /// </summary>
        object System.ICloneable.Clone()
        {
            return this.Clone();
        }
    }
}
