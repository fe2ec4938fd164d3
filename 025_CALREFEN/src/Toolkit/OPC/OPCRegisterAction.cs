using System;

namespace CALREFEN.Toolkit.OPC
{
    /// <summary>
    /// Represents a register action.
    /// </summary>
    public class OPCRegisterAction : OPCAction
    {
        /// <summary>
        /// Tag-Type
        /// </summary>
        public Type TagType { get; private set; }

        /// <summary>
        /// Wether tag is writable or not.
        /// </summary>
        public bool IsWritable { get; private set; }

        /// <inheritdoc />
        public OPCRegisterAction(string tagName, Type type, bool writable = false) : base(tagName)
        {
            // TagType and IsWritable are passed unchanged to the link's Register when the queue
            // processes this action.
            TagType = type;
            IsWritable = writable;
        }
    }
}
