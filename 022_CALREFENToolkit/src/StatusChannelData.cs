using System;
using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Communication data class for <see cref="StatusChannel"/>.
    /// </summary>
    [DataContract]
    [ReflectionKnownType]
    public class StatusChannelData
    {
        /// <summary>
        /// Gets or sets the status channel.
        /// </summary>
        /// <value>The status channel.</value>
        [DataMember]
        public StatusChannel StatusChannel { get; set; }

        /// <summary>
        /// Gets or sets the time stamp.
        /// </summary>
        /// <value>The time stamp.</value>
        [DataMember]
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        [DataMember]
        public string Text { get; set; }
    }
}
