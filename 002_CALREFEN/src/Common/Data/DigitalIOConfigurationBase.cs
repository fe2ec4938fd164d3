using System;
using System.Runtime.Serialization;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Shared settings of the unmasked digital I/O configurations; only DataMember-marked
    /// properties take part in data contract serialization.
    /// </summary>
    [Serializable]
    [DataContract]
    public abstract class DigitalIOConfigurationBase
    {
        protected DigitalIOConfigurationBase()
        {
        }

        /// <summary>
        ///     The value to be set on output ports or expected on input ports.
        /// </summary>
        [DataMember]
        public WordBitMask Values { get; set; }

        /// <summary>
        ///     The mask determines, which bits of the Values string are used and which are ignored.
        /// </summary>
        [DataMember]
        public WordBitMask Mask { get; set; }

        /// <summary>
        ///     If true all outgoin values and all incoming values will be inverted.
        /// </summary>
        [DataMember]
        public bool Invert { get; set; }
    }
}
