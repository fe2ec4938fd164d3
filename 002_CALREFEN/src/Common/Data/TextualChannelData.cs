using System;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// A channel data object that holds a textual information.
    /// </summary>
    public class TextualChannelData : ChannelDataBase<string>
    {
        /// <summary>
        /// Constructs a new instance with custom initial configuration.
        /// </summary>
        /// <param name="sourceID"></param>
        /// <param name="sourceName"></param>
        /// <param name="timeStamp"></param>
        /// <param name="value"></param>
        public TextualChannelData(Guid sourceID, string sourceName, DateTime timeStamp, string value)
            : base(sourceID, sourceName, timeStamp, value)
        {
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <value>
        /// A <see cref="System.String" /> that represents this instance.
        /// </value>
        public string StringData
        {
            get
            {
                // Returns the same reference as Data, so a null value comes through as null.
                return Data;
            }
        }
    }

}
