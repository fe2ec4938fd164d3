using System.Runtime.Serialization;
using CALREFEN.Common.Constants;
using CALREFEN.Driver.Constants;

namespace CALREFEN.Driver.Data
{
    /// <summary>
    /// Description of a numerical channel.
    /// </summary>
    /// <seealso cref="ResultChannelParameter"/>
    [DataContract]
    public class NumericalChannelParameter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NumericalChannelParameter"/> class.
        /// </summary>
        public NumericalChannelParameter() : this(string.Empty, true, false, false, NumericalMeasurementType.Distance)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NumericalChannelParameter"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="isInitialized">if set to <c>true</c> [is initialized].</param>
        /// <param name="isReadonly">if set to <c>true</c> [is readonly].</param>
        /// <param name="isWriteonly">if set to <c>true</c> [is writeonly].</param>
        /// <param name="type">The numerical measurement type.</param>
        /// <param name="extendedChannelType">The extended channel type.</param>
        public NumericalChannelParameter(string name, bool isInitialized, bool isReadonly, bool isWriteonly, NumericalMeasurementType type, ExtendedChannelType extendedChannelType = ExtendedChannelType.None)
        {
            // Setters are private so the channel description is fixed after construction; the data
            // contract serializer still fills them on deserialization.
            Name = name;
            IsInitialized = isInitialized;
            IsReadonly = isReadonly;
            IsWriteonly = isWriteonly;
            MeasurementType = type;
            ExtendedChannelType = extendedChannelType;
        }

        /// <summary>
        /// Gets the name of the channel.
        /// </summary>
        /// <value>The name.</value>
        [DataMember(Name = "Name")]
        public string Name { get; private set; }

        /// <summary>
        /// Gets the read-only flag.
        /// </summary>
        /// <value>The read-only flag.</value>
        [DataMember(Name = "IsReadonly")]
        public bool IsReadonly { get; private set; }

        /// <summary>
        /// Gets the write-only flag.
        /// </summary>
        /// <value>The write-only flag.</value>
        [DataMember(Name = "IsWriteonly")]
        public bool IsWriteonly { get; private set; }

        /// <summary>
        /// Gets the initialized flag.
        /// </summary>
        /// <value>The initialized flag.</value>
        [DataMember(Name = "IsInitialized")]
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Gets the numerical measurement type.
        /// </summary>
        /// <returns>Returns the numerical measurement type.</returns>
        [DataMember(Name = "NumericalMeasurementType")]
        public NumericalMeasurementType MeasurementType { get; private set; }

        /// <summary>
        /// Gets the extended channel type
        /// </summary>
        /// <returns>Returns the extended channel type.</returns>
        [DataMember(Name = "ExtendedChannelType")]
        public ExtendedChannelType ExtendedChannelType { get; private set; }
    }
}
