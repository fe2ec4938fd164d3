/*
 * Holds the Garmerio spectrum source parameters: an abstract base that adds opto measuring
 * settings to SpectrumSourceParameter, and IVP and IIIP subclasses built from the same eighteen
 * arguments. Each constructor hands the ten module arguments to SpectrumSourceParameter and the
 * eight opto arguments to the abstract base, which stores them. The five IVP-only settings are not
 * constructor arguments and are set afterwards. The runtime type of a source is what the
 * GarmerioSpectralUnitParameter checks use to classify a unit. Every type carries both data
 * contract and XML names, so it can be written by either serializer.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Schema;
using System.Xml.Serialization;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Serialization;
using CALREFEN.Driver.Core;

namespace CALREFEN.Driver.Data
{
    /// <summary>
    ///  This class represent the properties of spectral units (sub-modules) of the equipment.
    /// </summary>
    [Serializable]
    [DataContract]
    public abstract class GarmerioSpectrumSourceParameterBase : SpectrumSourceParameter
    {
        #region [public properties]

        /// <summary>
        /// Settings shared by both Garmerio source variants, serialized both as data members and as
        /// XML attributes under the same names.
        /// </summary>
        [DataMember(Name = "OptoMonitorPixel")]
        [XmlAttribute("OptoMonitorPixel")]
        public ushort OptoMonitorPixel { get; set; }

        /// <summary>
        /// Stored as a ushort and printed by ToString with the label Pixel Average.
        /// </summary>
        [DataMember(Name = "OptoPixelAverage")]
        [XmlAttribute("OptoPixelAverage")]
        public ushort OptoPixelAverage { get; set; }

        /// <summary>
        /// A ushort, while OptoMeasBoxHeightInPercent is a float. ToString prints it as Meas Box
        /// Width.
        /// </summary>
        [DataMember(Name = "OptoMeasBoxWidth")]
        [XmlAttribute("OptoMeasBoxWidth")]
        public ushort OptoMeasBoxWidth { get; set; }

        /// <summary>
        /// ToString labels this value Delay After Edge [ms].
        /// </summary>
        [DataMember(Name = "OptoSafetyInMs")]
        [XmlAttribute("OptoSafetyInMs")]
        public ushort OptoSafetyInMs { get; set; }

        /// <summary>
        /// A float that ToString prints with a [%] label; no range is applied when it is set.
        /// </summary>
        [DataMember(Name = "OptoMeasBoxHeightInPercent")]
        [XmlAttribute("OptoMeasBoxHeightInPercent")]
        public float OptoMeasBoxHeightInPercent { get; set; }

        /// <summary>
        /// ToString labels this value Dark Every N Plates.
        /// </summary>
        [DataMember(Name = "OptoDarkEvery")]
        [XmlAttribute("OptoDarkEvery")]
        public ushort OptoDarkEvery { get; set; }

        [DataMember(Name = "OptoFloatingReference")]
        [XmlAttribute("OptoFloatingReference")]
        public bool OptoFloatingReference { get; set; }

        /// <summary>
        /// A float like the box height, also printed with a [%] label.
        /// </summary>
        [DataMember(Name = "OptoLevelDiffInPercent")]
        [XmlAttribute("OptoLevelDiffInPercent")]
        public float OptoLevelDiffInPercent { get; set; }

        /// <summary>
        /// The function to create a list of spectrum source parameters. The list will contain as many invocations 
        /// of this struct as there are flash lamps on the device.
        /// </summary>
        protected GarmerioSpectrumSourceParameterBase(Guid moduleId,
            String moduleSerial,
            CALREFEN.Driver.Core.IntegrationTime integrationTime,
            CALREFEN.Driver.Core.Average average,
            SpectralMeasurementChannelType moduleType,
            SpectralRange spectralRange,
            SpectralArgument wavelengthArray,
            bool hasFlashLamp,
            double flashIntegTime,
            double adcMax,
            UInt16 optoMonitorPixel,
            UInt16 optoPixelAverage,
            UInt16 optoMeasBoxWidth,
            UInt16 optoSafetyInMs,
            float optoMeasBoxHeightInPercent,
            UInt16 optoDarkEvery,
            bool optoFloatingReference,
            float optoLevelDiffInPercent)
            : base(moduleId,
            moduleSerial,
            integrationTime,
            average,
            moduleType,
            spectralRange,
            wavelengthArray,
            hasFlashLamp,
            flashIntegTime,
            adcMax)
        {
            // These assignments run after the SpectrumSourceParameter constructor has finished, so
            // code in that constructor still sees the opto settings at zero and false.
            OptoMonitorPixel = optoMonitorPixel;
            OptoPixelAverage = optoPixelAverage;
            OptoMeasBoxWidth = optoMeasBoxWidth;
            OptoSafetyInMs = optoSafetyInMs;
            OptoMeasBoxHeightInPercent = optoMeasBoxHeightInPercent;
            OptoDarkEvery = optoDarkEvery;
            OptoFloatingReference = optoFloatingReference;
            OptoLevelDiffInPercent = optoLevelDiffInPercent;
        }
        #endregion



        #region [overriden methods]
        /// <summary>
        /// Appends one line per Garmerio setting to the base text, each ending in CRLF, so the
        /// output reads the same on every platform.
        /// </summary>
        public override string ToString()
        {
            // For example, OptoMonitorPixel 512 and OptoFloatingReference true add the lines "
            // Monitored Pixel      : 512" and "    Floating Reference   : True". The floats use
            // the current culture, so 12.5 can print as 12,5.
            return base.ToString()
                + "    Monitored Pixel      : " +
                    this.OptoMonitorPixel.ToString() + "\r\n" +
                "    Pixel Average        : " +
                    this.OptoPixelAverage.ToString() + "\r\n" +
                "    Meas Box Width       : " +
                    this.OptoMeasBoxWidth.ToString() + "\r\n" +
                "    Delay After Edge [ms]: " +
                    this.OptoSafetyInMs.ToString() + "\r\n" +
                "    Meas Box Height  [%] : " +
                    this.OptoMeasBoxHeightInPercent.ToString() + "\r\n" +
                "    Dark Every N Plates  : " +
                    this.OptoDarkEvery.ToString() + "\r\n" +
                "    Floating Reference   : " +
                    this.OptoFloatingReference.ToString() + "\r\n" +
                "    Level Difference [%] : " +
                    this.OptoLevelDiffInPercent.ToString() + "\r\n";
        }
        #endregion
    }
    /// <summary>
    /// Adds five IVP-only members to the shared opto settings.
    /// </summary>
    [Serializable]
    [DataContract(Name = "GarmerioIVPSpectrumSourceParameter")]
    [XmlRoot("GarmerioIVPSpectrumSourceParameter")]
    public class GarmerioIVPSpectrumSourceParameter : GarmerioSpectrumSourceParameterBase
    {
        /// <summary>
        /// Passes all eighteen arguments to the base unchanged; the five IVP members stay zero
        /// until assigned.
        /// </summary>
        public GarmerioIVPSpectrumSourceParameter(Guid moduleId,
            String moduleSerial,
            CALREFEN.Driver.Core.IntegrationTime integrationTime,
            CALREFEN.Driver.Core.Average average,
            SpectralMeasurementChannelType moduleType,
            SpectralRange spectralRange, 
            SpectralArgument wavelengthArray, 
            bool hasFlashLamp, 
            double flashIntegTime, 
            double adcMax, 
            UInt16 optoMonitorPixel,
            UInt16 optoPixelAverage,
            UInt16 optoMeasBoxWidth,
            UInt16 optoSafetyInMs,
            float optoMeasBoxHeightInPercent,
            UInt16 optoDarkEvery,
            bool optoFloatingReference,
            float optoLevelDiffInPercent)
            : base(moduleId,
            moduleSerial,
            integrationTime,
            average,
            moduleType,
            spectralRange,
            wavelengthArray,
            hasFlashLamp,
            flashIntegTime,
            adcMax,
            optoMonitorPixel,
            optoPixelAverage,
            optoMeasBoxWidth,
            optoSafetyInMs,
            optoMeasBoxHeightInPercent,
            optoDarkEvery,
            optoFloatingReference,
            optoLevelDiffInPercent)
        {
        }

        /// <summary>
        /// The IVP members are not in the ToString text, which the abstract base defines and this
        /// class does not override.
        /// </summary>
        [DataMember(Name = "OptoAverageReference")]
        [XmlAttribute("OptoAverageReference")]
        public ushort OptoAverageReference { get; set; }

        [DataMember(Name = "OptoAverageSample")]
        [XmlAttribute("OptoAverageSample")]
        public ushort OptoAverageSample { get; set; }

        [DataMember(Name = "OptoLevelDark")]
        [XmlAttribute("OptoLevelDark")]
        public ushort OptoLevelDark { get; set; }

        [DataMember(Name = "OptoLevelWhite")]
        [XmlAttribute("OptoLevelWhite")]
        public ushort OptoLevelWhite { get; set; }

        /// <summary>
        /// A byte, unlike the ushort members above, so values above 255 cannot be stored.
        /// </summary>
        [DataMember(Name = "OptoMasterModule")]
        [XmlAttribute("OptoMasterModule")]
        public byte OptoMasterModule { get; set; }

    }
    /// <summary>
    /// IIIP variant; adds nothing to the shared Garmerio settings, so it is distinguished only by
    /// its runtime type.
    /// </summary>
    [Serializable]
    [DataContract(Name = "GarmerioIIIPSpectrumSourceParameter")]
    [XmlRoot("GarmerioIIIPSpectrumSourceParameter")]
    public class GarmerioIIIPSpectrumSourceParameter : GarmerioSpectrumSourceParameterBase
    {
        /// <summary>
        /// The argument list and forwarding match the IVP constructor exactly, so the choice
        /// between the two constructors alone decides how the unit checks classify the source.
        /// </summary>
        public GarmerioIIIPSpectrumSourceParameter(Guid moduleId,
            String moduleSerial,
            CALREFEN.Driver.Core.IntegrationTime integrationTime,
            CALREFEN.Driver.Core.Average average,
            SpectralMeasurementChannelType moduleType,
            SpectralRange spectralRange, 
            SpectralArgument wavelengthArray, 
            bool hasFlashLamp, 
            double flashIntegTime, 
            double adcMax, 
            UInt16 optoMonitorPixel,
            UInt16 optoPixelAverage,
            UInt16 optoMeasBoxWidth,
            UInt16 optoSafetyInMs,
            float optoMeasBoxHeightInPercent,
            UInt16 optoDarkEvery,
            bool optoFloatingReference,
            float optoLevelDiffInPercent)
            : base(moduleId,
            moduleSerial,
            integrationTime,
            average,
            moduleType,
            spectralRange,
            wavelengthArray,
            hasFlashLamp,
            flashIntegTime,
            adcMax,
            optoMonitorPixel,
            optoPixelAverage,
            optoMeasBoxWidth,
            optoSafetyInMs,
            optoMeasBoxHeightInPercent,
            optoDarkEvery,
            optoFloatingReference,
            optoLevelDiffInPercent)
        {
        }
    }
}
