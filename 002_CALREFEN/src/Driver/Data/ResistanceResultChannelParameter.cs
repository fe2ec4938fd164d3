/*
 * Adds an output resistance unit to the numerical result channel parameter. The parameterless
 * constructor, which XmlSerializer needs, passes an empty name and the default measurement type.
 */
using System;
using System.Xml.Serialization;
using CALREFEN.Common.Constants;
using CALREFEN.Driver.Constants;

namespace CALREFEN.Driver.Data
{
    [Serializable]
    [XmlRoot(nameof(ResistanceResultChannelParameter))]
    public class ResistanceResultChannelParameter : NumericalResultChannelParameter
    {
        public ResistanceResultChannelParameter(string name, NumericalMeasurementType numericalMeasurementType) : base(
            name, numericalMeasurementType)
        {
        }

        public ResistanceResultChannelParameter() : base(string.Empty, default(NumericalMeasurementType))
        {
        }

        /// <summary>
        /// The protected setter limits assignment to this class and derived classes, so both
        /// constructors here leave it at the enum default.
        /// </summary>
        [XmlElement("OutputResistanceResultUnit")]
        public ResistanceResultUnit OutputResistanceResultUnit { get; protected set; }
    }
}
