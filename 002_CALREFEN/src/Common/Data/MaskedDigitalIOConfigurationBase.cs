using System;
using System.Xml.Serialization;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Separate from DigitalIOConfigurationBase, so masked and unmasked configurations share no
    /// base type.
    /// </summary>
    [Serializable]
    public abstract class MaskedDigitalIOConfigurationBase
    {
        protected MaskedDigitalIOConfigurationBase()
        {
            Invert = false;
            // Defaults to true for every masked configuration, input or output; no code here reads
            // it.
            IsThreeState = true;
        }

        /// <summary>
        ///     The value to be set on output ports or expected on input ports.
        /// </summary>
        public WordBitMask Values { get; set; }

        /// <summary>
        ///     The mask determines, which bits of the Values string are used and which are ignored.
        /// </summary>
        public WordBitMask Mask { get; set; }

        /// <summary>
        ///     If true all outgoin values and all incoming values will be inverted.
        /// </summary>
        public bool Invert { get; set; }

        /// <summary>
        /// Sort of a "hack". Ideally we would like to be able to refer to different types but right now we cannot do that.
        /// Thus we just have one MaskedDigitalsConfiguration where we can distinguish more by additional properties.
        /// </summary>
        /// <remarks>
        /// This is partly duplicated in MaskedDigitalOutConfiguration but it do not decrease the readability anyway.
        /// </remarks>
        public bool IsThreeState { get; set; }
    }
}
