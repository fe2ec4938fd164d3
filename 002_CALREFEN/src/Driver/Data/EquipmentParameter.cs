using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Common.Serialization;

namespace CALREFEN.Driver.Data
{
    /// <summary>
    /// Only SpectralUnitParameter is registered as a known type, so other unit subclasses placed in
    /// the unit lists depend on registration elsewhere to round-trip through the data contract
    /// serializer.
    /// </summary>
    [DataContract(Name = "EquipmentParameter")]
    [KnownType(typeof(SpectralUnitParameter))]
    public class EquipmentParameter : SerializableObjectBase<EquipmentParameter>
    {
        /// <summary>
        /// Cached on first read of ResultChannels and never cleared, so later changes to
        /// UnitParameters are not reflected in that property.
        /// </summary>
        private ResultChannelParameterList _resultChannelList;

        /// <summary>
        /// Initializes a new instance of the <see cref="EquipmentParameter"/> class.
        /// </summary>
        public EquipmentParameter()
        {
            // All lists are created here so a freshly constructed instance never exposes null
            // collections; deserialization may still replace them through the public setters.
            UnitParameters = new UnitParameterList();
            AllUnitParameters = new UnitParameterList();

            DigitalChannelParameters = new DigitalChannelParameterList();
            NumericalChannelParameters = new NumericalChannelParameterList();
            SpectralChannelParameters = new SpectralChannelParameterList();
            TextualChannelParameters = new TextualChannelParameterList();
        }

        /// <summary>
        ///   Returns the name of the used xml namespace to produce/parse a xml respresentation of the parameter.
        /// </summary>
        protected override string XmlNamespace
        {
            get { return "http://www.instruments.example/spectral/EquipmentParameter/1_0"; }
        }

        /// <summary>
        /// Gets a collection of all known <see cref="ResultChannelParameter"/>.
        /// </summary>
        [IgnoreDataMember]
        public ResultChannelParameterList ResultChannels
        {
            // Built lazily from UnitParameters at first access; call GetResultChannelParameter
            // directly to get a fresh snapshot after the units change.
            get { return _resultChannelList ?? (_resultChannelList = GetResultChannelParameter()); }
        }

        /// <summary>
        /// List of <see cref="UnitParameter"/> available in the equipment.
        /// </summary>
        /// <remarks>
        /// Available units
        /// Unit state maschine state affected
        /// Measurements had been performed
        /// States of Enabled and Initialized are set for every unit on individual base
        /// </remarks>
        [DataMember(Name = "UnitParameters")]
        public UnitParameterList UnitParameters { get; set; }

        /// <summary>
        /// List of <see cref="UnitParameter"/> supported i.e. ready to use on the equipment.
        /// </summary>
        /// <remarks>
        /// Completely usable unit
        /// Unit state maschine state not affected
        /// Measurements had not been performed
        /// States of Enabled is set for every unit on individual base
        /// States of Initialized is set for every unit on overall equipment base
        /// </remarks>
        [DataMember(Name = "AllUnitParameters")]
        public UnitParameterList AllUnitParameters { get; set; }

        /// <summary>
        /// List of <see cref="DigitalChannelParameter"/> that enlist all available digital channels.
        /// </summary>
        [DataMember(Name = "DigitalChannelParameters")]
        public DigitalChannelParameterList DigitalChannelParameters { get; set; }

        /// <summary>
        /// List of <see cref="NumericalChannelParameter"/> that enlist all available numerical channels.
        /// </summary>
        [DataMember(Name = "NumericalChannelParameters")]
        public NumericalChannelParameterList NumericalChannelParameters { get; set; }

        /// <summary>
        /// List of <see cref="SpectralChannelParameter"/> that enlist all available spectral channels.
        /// </summary>
        [DataMember(Name = "SpectralChannelParameters")]
        public SpectralChannelParameterList SpectralChannelParameters { get; set; }

        /// <summary>
        /// List of <see cref="TextualChannelParameter"/> that enlist all available textual channels.
        /// </summary>
        [DataMember(Name = "TextualChannelParameters")]
        public TextualChannelParameterList TextualChannelParameters { get; set; }

        /// <summary>
        /// Looks up by unit id in UnitParameters only, not in AllUnitParameters; the result for an
        /// unknown id is whatever the list indexer returns.
        /// </summary>
        public UnitParameter this[Guid unitId]
        {
            get { return UnitParameters[unitId]; }
        }

        /// <summary>
        /// Returns a new list each call, filtered by runtime type, so subclasses of
        /// SpectralUnitParameter are included and edits to the result do not affect UnitParameters.
        /// </summary>
        public IList<SpectralUnitParameter> GetSpectralUnitParameter()
        {
            return UnitParameters.OfType<SpectralUnitParameter>().ToList();
        }

        public IList<GarmerioResistanceUnitParameter> GetResistanceUnitParameter()
        {
            return UnitParameters.OfType<GarmerioResistanceUnitParameter>().ToList();
        }

        /// <summary>
        /// Concatenates the channels of every unit in list order without removing duplicates; no
        /// units yields an empty list.
        /// </summary>
        public ResultChannelParameterList GetResultChannelParameter()
        {
            var resultChannelParameterList = new ResultChannelParameterList();

            foreach (var unitParameter in UnitParameters)
            {
                resultChannelParameterList.AddRange(unitParameter.ChannelParameters);
            }

            return resultChannelParameterList;
        }
    }
}
