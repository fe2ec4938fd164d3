using CALREFEN.Composables;
using System;

namespace CALREFEN.Driver
{
    /// <summary>
    /// Container for buslink object attributes. These contains mainly 
    /// - type of object (part of channel number in buslink)
    /// - bus Direction (part of channel number in buslink)
    /// - pseudo (registered) component
    /// - writing mode
    /// - size of buslink channel
    /// - current status byte
    /// </summary>
    /// <remarks>
    /// on Extension: Update implementation of Clone() too
    /// </remarks>
    public interface IBuslinkObjectAttributes : ICloneable
    {
        /// <summary>
        /// Type for channel or e.g. parameterization command
        /// The type is encoded in the channel number
        /// </summary>
        BusChannelType ObjectType { get; set; }

        /// <summary>
        /// Direction for channel seen from buslink interface 
        /// The type is encoded in the channel number
        /// </summary>
        BusDirection Direction { get; set; }

        /// <summary>
        /// The composable that is satisfied by specified buslink object's assembly address/channel
        /// </summary>
        IComposable RegisteredComposable { get; set; }

        /// <summary>
        /// Bytesize of the object/channel
        /// </summary>
        uint ByteSize { get; set; }

        /// <summary>
        /// Current status byte for channel
        /// May be AMM status bytes or >Info status bytes
        /// </summary>
        byte Status { get; set; }
    }
}
