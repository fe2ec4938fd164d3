using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;

using CALREFEN.Driver.Core;

namespace CALREFEN.Driver.Data
{
    /// <summary>
    /// Settings of one spectrum source (module), carried by both data-contract and XML
    /// serialization.
    /// </summary>
    [Serializable]
    [DataContract]
    [XmlRoot("SpectrumSourceParameter")]
    public class SpectrumSourceParameter
    {
        [DataMember(Name = "ModuleId")]
        [XmlAttribute("ModuleId")]
        public Guid ModuleId { get; set; }

        [DataMember(Name = "IntegrationTime")]
        [XmlElement("IntegrationTime")]
        public IntegrationTime IntegrationTime { get; set; }

        [DataMember(Name = "Average")]
        [XmlElement("Average")]
        public Core.Average Average { get; set; }

        [DataMember(Name = "ModuleType")]
        [XmlElement("ModuleType")]
        public SpectralMeasurementChannelType ModuleType { get; set; }

        [DataMember(Name = "ModuleDriverType")]
        [XmlElement("ModuleDriverType")]
        public string ModuleDriverType { get; set; }

        [DataMember(Name = "WavelengthArray")]
        [XmlElement("WavelengthArray")]
        public SpectralArgument WavelengthArray { get; set; }

        [DataMember(Name = "SpectralRange")]
        [XmlElement("SpectralRange")]
        public SpectralRange SpectralRange { get; set; }

        [DataMember(Name = "ModuleSerial")]
        [XmlElement("ModuleSerial")]
        public string ModuleSerial { get; set; }

        /// <summary>
        /// No constructor sets this, so it stays null unless assigned or deserialized.
        /// </summary>
        [DataMember(Name = "LinkedSpectrumSources")]
        [XmlElement("LinkedSpectrumSources")]
        public List<int> LinkedSpectrumSources { get; set; }

        /// <summary>
        /// Private setter: only the full constructor or a serializer can set this.
        /// </summary>
        [DataMember(Name = "HasFlashLamp")]
        [XmlAttribute("HasFlashLamp")]
        public bool HasFlashLamp { get; private set; }

        /// <summary>
        /// Only the full constructor or a serializer can set this; the parameterless constructor
        /// leaves it 0.
        /// </summary>
        [DataMember(Name = "FlashIntegrationTime")]
        [XmlAttribute("FlashIntegrationTime")]
        public double FlashIntegrationTime { get; private set; }

        /// <summary>
        /// Gets or sets the ADC digital unit 'Min'.
        /// e.g. EZ3900 has an ADC range of "-10" LSB.
        /// This implies that any measured value of "-8" should represent a reasonable value of approximately
        /// actual 0 counts.
        /// </summary>
        /// <value>
        /// The ADC min.
        /// </value>
        [DataMember(Name = "AdcMin")]
        [XmlAttribute("AdcMin")]
        public double AdcMin { get; set; }

        /// <summary>
        /// Gets the ADC digital unit 'Max'.
        /// e.g. FX2000 has a typical ADC full scale of '4095' LSB
        /// </summary>
        /// <value>
        /// The ADC max.
        /// </value>
        [DataMember(Name = "AdcMax")]
        [XmlAttribute("AdcMax")]
        public double AdcMax { get; private set; }

        /// <summary>
        /// Gets or sets the expected or actual result step.
        /// </summary>
        /// <value>
        /// The result step.
        /// </value>
        public ModuleCompensationFlags[] ExpectedResultSteps { get; set; }

        /// <summary>
        /// Gets or sets the possible result steps.
        /// </summary>
        /// <value>
        /// The possible result steps.
        /// </value>
        public ModuleCompensationFlags[] PossibleResultSteps { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpectrumSourceParameter"/> class.
        /// </summary>
        public SpectrumSourceParameter() : this(Guid.Empty, string.Empty, null, null, SpectralMeasurementChannelType.CCD_LINEAR, SpectralRange.VIS_NIR, null, false, 0, 0) { }

        /// <summary>
        /// Stores the arguments as given. AdcMin and LinkedSpectrumSources are not parameters:
        /// AdcMin stays 0 and the list stays null.
        /// </summary>
        public SpectrumSourceParameter(Guid moduleId, string moduleSerial, IntegrationTime integrationTime, Core.Average average,
            SpectralMeasurementChannelType moduleType, SpectralRange spectralRange, SpectralArgument wavelengthArray, bool hasFlashLamp,
            double flashIntegTime, double adcMax)
        {
            ModuleId = moduleId;
            ModuleSerial = moduleSerial;
            IntegrationTime = integrationTime;
            Average = average;
            ModuleType = moduleType;
            WavelengthArray = wavelengthArray;
            SpectralRange = spectralRange;
            HasFlashLamp = hasFlashLamp;
            FlashIntegrationTime = flashIntegTime;
            AdcMax = adcMax;
        }

        /// <summary>
        /// Reads IntegrationTime.Value and Average.Value; where the parameterless constructor left
        /// them null, their lines stay empty.
        /// </summary>
        public override string ToString()
        {
            return ""
                + "    " + "\r\n"
                + "    " + "Module" + " (" + ModuleId.ToString() + ")" + "\r\n"
                + "    " + "---------------------------------------" + "\r\n"
                + "    " + "Module Type          : " + ModuleType.ToString() + "\r\n"
                + "    " + "Serial Number        : " + ModuleSerial + "\r\n"
                + "    " + "Spectral Range       : " + EnumDescriptionReflector.GetDescription(SpectralRange) + "\r\n"
                + "    " + "Integration Time [ms]: " + IntegrationTime?.Value + "\r\n"
                + "    " + "Average              : " + Average?.Value + "\r\n";
        }
    }

    /// <summary>
    /// A list of spectrum sources that can also be looked up by module id.
    /// </summary>
    public class SpectrumSourceParameterList : List<SpectrumSourceParameter>
    {
        public SpectrumSourceParameter this[Guid id]
        {
            get
            {
                // Returns the first match, so a duplicated ModuleId hides the later entries.
                // Returns null when nothing matches.
                return this.FirstOrDefault(delegate(SpectrumSourceParameter moduleParameter)
                {
                    return moduleParameter.ModuleId.Equals(id);
                });
            }
        }
    }
}
