/*
 * Holds one layer definition's settings: an example spectrum, a wavelength window, input lower and
 * upper limits, an InputSignalNoiseBehavior value, a material file, a peak filter and a sum-peak
 * flag. Properties carry both DataContract and XmlSerializer names, so either serializer can write
 * the object. Clone gives a member-by-member copy, which FilmLayerDefinitionCollection.Clone
 * applies to every element.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Calculation.Film
{
    [Serializable]
    public class FilmLayerDefinition : ICloneable<FilmLayerDefinition>, ICloneable
    {
        /// <summary>
        /// Defaults let a new definition work without setting every limit: input range 1 to 200,
        /// InputSignalNoiseBehavior 20, and wavelength window 0 to 10000. The float literals widen
        /// exactly to double.
        /// </summary>
        public FilmLayerDefinition()
        {
            InputLowerLimit = 1f;
            InputUpperLimit = 200f;
            InputSignalNoiseBehavior = 20f;
            LowerWavelengthLimit = 0f;
            UpperWavelengthLimit = 10000.0f;
        }

        [DataMember(Name = "ExampleSpectrum")]
        [XmlElement("ExampleSpectrum")]
        public SpectrumResult ExampleSpectrum { get; set; }

        [DataMember(Name = "LowerWavelengthLimit")]
        [XmlAttribute("LowerWavelengthLimit")]
        public double LowerWavelengthLimit { get; set; }

        [DataMember(Name = "UpperWavelengthLimit")]
        [XmlAttribute("UpperWavelengthLimit")]
        public double UpperWavelengthLimit { get; set; }

        [DataMember(Name = "InputLowerLimit")]
        [XmlAttribute("InputLowerLimit")]
        public double InputLowerLimit { get; set; }

        [DataMember(Name = "InputUpperLimit")]
        [XmlAttribute("InputUpperLimit")]
        public double InputUpperLimit { get; set; }
        
        [DataMember(Name = "InputSignalNoiseBehavior")]
        [XmlAttribute("InputSignalNoiseBehavior")]
        public double InputSignalNoiseBehavior { get; set; }

        /// <summary>
        /// Unlike the other properties this one has no Xml attribute, so XmlSerializer writes it as
        /// a child element named after the property.
        /// </summary>
        [DataMember(Name = "InputMaterialFile")]
        public NamedByteData InputMaterialFile { get; set; }

        [DataMember(Name = "PeakFilter")]
        [XmlAttribute("PeakFilter")]
        public FilmLayerDefinitionPeakFilter PeakFilter { get; set; }

        [DataMember(Name = "IsSumPeak")]
        [XmlAttribute("IsSumPeak")]
        public bool IsSumPeak { get; set; }
        
        /// <summary>
        /// Copies each property by plain assignment and calls no Clone on any member, so any object
        /// that ExampleSpectrum, InputMaterialFile or PeakFilter refers to is shared by the
        /// original and the copy.
        /// </summary>
        public FilmLayerDefinition Clone()
        {
            return new FilmLayerDefinition
            {
                ExampleSpectrum = ExampleSpectrum,
                LowerWavelengthLimit = LowerWavelengthLimit,
                UpperWavelengthLimit = UpperWavelengthLimit,
                InputSignalNoiseBehavior = InputSignalNoiseBehavior,
                InputUpperLimit = InputUpperLimit,
                InputLowerLimit = InputLowerLimit,
                InputMaterialFile = InputMaterialFile,
                PeakFilter = PeakFilter,
                IsSumPeak = IsSumPeak
            };
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
