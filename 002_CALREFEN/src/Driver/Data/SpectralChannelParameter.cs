/*
 * Describes one spectral measurement channel: its name, read and write flags, initialization
 * state, measurement type and extended channel type. Values are set only by the constructor or by
 * the data contract serializer, which can fill private setters.
 */
using System.Runtime.Serialization;
using CALREFEN.Common.Constants;

namespace CALREFEN.Driver.Data
{
    [DataContract]
    public class SpectralChannelParameter
    {
        /// <summary>
        /// Defaults to an initialized, readable and writable Transmission channel on Det1 with an
        /// empty name.
        /// </summary>
        public SpectralChannelParameter() : this(string.Empty, true, false, false,
            SpectralMeasurementChannelType.Transmission, ExtendedChannelType.Det1)
        {
        }

        public SpectralChannelParameter(string name, bool isInitialized, bool isReadonly, bool isWriteonly,
            SpectralMeasurementChannelType type, ExtendedChannelType extendedChannelType = ExtendedChannelType.Det1)
        {
            Name = name;
            IsInitialized = isInitialized;
            IsReadonly = isReadonly;
            IsWriteonly = isWriteonly;
            MeasurementType = type;
            ExtendedChannelType = extendedChannelType;
        }

        [DataMember(Name = nameof(Name))] public string Name { get; private set; }

        [DataMember(Name = nameof(IsReadonly))] public bool IsReadonly { get; private set; }

        [DataMember(Name = nameof(IsWriteonly))]
        public bool IsWriteonly { get; private set; }

        [DataMember(Name = nameof(IsInitialized))]
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Stored under the key SpectralMeasurementChannelType, not MeasurementType, so serialized
        /// data must use that key.
        /// </summary>
        [DataMember(Name = nameof(SpectralMeasurementChannelType))]
        public SpectralMeasurementChannelType MeasurementType { get; private set; }


        [DataMember(Name = nameof(ExtendedChannelType))]
        public ExtendedChannelType ExtendedChannelType { get; private set; }
    }
}
