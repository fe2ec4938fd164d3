using System.Runtime.Serialization;

using CALREFEN.Common.Constants;

namespace CALREFEN.Driver.Data
{
    /// <summary>
    /// Contains information about textual channels
    /// </summary>
    [DataContract]
    public class TextualChannelParameter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TextualChannelParameter"/> class.
        /// </summary>
        public TextualChannelParameter() : this(string.Empty, true, false, false, ExtendedChannelType.Undefined) {}

        /// <summary>
        /// Initializes a new instance of the <see cref="TextualChannelParameter"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="isInitialized">if set to <c>true</c> [is initialized].</param>
        /// <param name="isReadonly">if set to <c>true</c> [is readonly].</param>
        /// <param name="isWriteonly">if set to <c>true</c> [is writeonly].</param>
        /// <param name="extendedChannelType">Type of the extended channel.</param>
        public TextualChannelParameter(string name,
                                       bool isInitialized,
                                       bool isReadonly,
                                       bool isWriteonly = false,
                                       ExtendedChannelType extendedChannelType = ExtendedChannelType.Undefined)
        {
            // Every property has a private setter, so a channel's flags are fixed once it is built
            // or deserialized.
            Name = name;
            IsInitialized = isInitialized;
            IsReadonly = isReadonly;
            IsWriteonly = isWriteonly;
            ExtendedChannelType = extendedChannelType;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [DataMember(Name = "Name")]
        public string Name { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is readonly.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is readonly; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "IsReadonly")]
        public bool IsReadonly { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is writeonly.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is writeonly; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "IsWriteonly")]
        public bool IsWriteonly { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is initialized.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is initialized; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "IsInitialized")]
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Gets the extended channel type.
        /// </summary>
        /// <value>
        /// The type of the extended channel.
        /// </value>
        [DataMember(Name = "ExtendedChannelType")]
        public ExtendedChannelType ExtendedChannelType { get; private set; }
    }
}
