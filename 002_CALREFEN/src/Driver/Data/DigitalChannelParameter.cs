using CALREFEN.Driver.Constants;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Driver.Data
{
    /// <summary>
    /// Contains configuration about digital channels (e.g. the <see cref="DigitalOutputChannel"/>).
    /// </summary>
    [DataContract]
    public class DigitalChannelParameter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DigitalChannelParameter"/> class.
        /// </summary>
        public DigitalChannelParameter()
        {
            // The default instance starts with an empty name and counts as initialized, with type
            // None and length zero.
            Name = string.Empty;
            IsInitialized = true;
            ChannelType = DigitalChannelType.None;
            Length = 0;
            // ReservedOutputs has no DataMember attribute, so the data contract serializer leaves
            // it out and it is null after deserialization.
            ReservedOutputs = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DigitalChannelParameter" /> class.
        /// </summary>
        /// <param name="name">The readable name (as in all components).</param>
        /// <param name="uniqueID">The unique identifier (as in all components).</param>
        /// <param name="isInitialized">if set to <c>true</c> the channel is initialized.</param>
        /// <param name="channelType">Type of the channel ( <see cref="DigitalChannelType"/> ).</param>
        /// <param name="length">Length of the channel (depends on the <see cref="DigitalChannelType"/>).</param>
        /// <param name="reservedOutputs">The reserved outputs.</param>
        public DigitalChannelParameter(string name, Guid uniqueID, bool isInitialized, DigitalChannelType channelType, int length, bool[] reservedOutputs = null)
        {
            // The values are stored as given, without checks; the reserved outputs array is kept
            // by reference.
            Name = name;
            UniqueID = uniqueID;
            IsInitialized = isInitialized;
            ChannelType = channelType;
            Length = length;
            ReservedOutputs = reservedOutputs;
        }

        #region properties

        /// <summary>
        /// Gets the readable name (as in all components).
        /// </summary>
        [DataMember(Name = "Name")]
        public string Name { get; private set; }

        /// <summary>
        /// Gets the unique identifier (as in all components).
        /// </summary>
        [DataMember(Name = "UniqueID")]
        public Guid UniqueID { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is initialized.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is initialized; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "IsInitialized")]
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Gets the type of the channel (<see cref="DigitalChannelType"/>).
        /// </summary>
        /// <value>
        /// The type of the channel.
        /// </value>
        [DataMember(Name = "ChannelType")]
        public DigitalChannelType ChannelType { get; private set; }

        /// <summary>
        /// Gets the length of the channel (depends on the <see cref="DigitalChannelType"/>).
        /// </summary>
        /// <value>
        /// The length.
        /// </value>
        [DataMember(Name = "Length")]
        public int Length { get; private set; }

        /// <summary>
        /// Gets the reserved outputs (<see cref="DigitalChannelType.ExtendedDigout"/> only).
        /// </summary>
        /// <value>
        /// The reserved outputs.
        /// </value>
        public bool[] ReservedOutputs { get; private set; }
        #endregion
    }

    /// <summary>
    /// A list to store/load <see cref="DigitalChannelParameter"/> instances.
    /// </summary>
    [XmlRoot("DigitalChannelParameterList")]
    [CollectionDataContract(Name = "DigitalChannelParameterList")]
    public class DigitalChannelParameterList : List<DigitalChannelParameter>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="List{DigitalChannelParameter}"/> class.
        /// </summary>
        public DigitalChannelParameterList()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="List{DigitalChannelParameter}"/> class.
        /// </summary>
        /// <param name="list">The list containing initial elements for this collection.</param>
        public DigitalChannelParameterList(IEnumerable<DigitalChannelParameter> list) : base(list)
        {
        }

        /// <summary>
        /// Gets the <see cref="DigitalChannelParameter"/> with the specified name.
        /// </summary>
        /// <value>
        /// The <see cref="DigitalChannelParameter"/>.
        /// </value>
        /// <param name="name">The readable name.</param>
        public DigitalChannelParameter this[string name]
        {
            // The lookup is ordinal and case-sensitive and returns the first match, so with
            // duplicate names later entries are never found; an unknown name gives null, and an
            // entry whose Name is null throws NullReferenceException.
            get { return this.FirstOrDefault(p => p.Name.Equals(name, StringComparison.Ordinal)); }
        }
    }
}
