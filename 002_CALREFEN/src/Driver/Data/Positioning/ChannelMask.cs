namespace CALREFEN.Driver.Data.Positioning
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    ///     A mask which is used in the configuration of a
    /// </summary>
    [Serializable]
    [DataContract]
    [Flags]
    public enum ChannelMask : ulong
    {
        /// <summary>
        ///     Mask for first channel
        /// </summary>
        Channel1 = 1 << 0,

        /// <summary>
        /// Bits 0 to 15 are input channels 1 to 16.
        /// </summary>
        Channel2 = 1 << 1,

        Channel3 = 1 << 2,

        Channel4 = 1 << 3,

        Channel5 = 1 << 4,

        Channel6 = 1 << 5,

        Channel7 = 1 << 6,

        Channel8 = 1 << 7,

        Channel9 = 1 << 8,

        Channel10 = 1 << 9,

        Channel11 = 1 << 10,

        Channel12 = 1 << 11,

        Channel13 = 1 << 12,

        Channel14 = 1 << 13,

        Channel15 = 1 << 14,

        Channel16 = 1 << 15,

        /// <summary>
        /// Bits 16 to 30 are output channels; OutputChannel3 and OutputChannel4 share bit 18, so
        /// they cannot be told apart.
        /// </summary>
        OutputChannel1 = 1 << 16,

        OutputChannel2 = 1 << 17,

        OutputChannel3 = 1 << 18,

        // WARNING! Identical values. The third seems to be unused.
        OutputChannel4 = 1 << 18,

        /// <summary>
        /// From here each output sits one bit below its number, for example OutputChannel5 is bit
        /// 19.
        /// </summary>
        OutputChannel5 = 1 << 19,

        OutputChannel6 = 1 << 20,

        OutputChannel7 = 1 << 21,

        OutputChannel8 = 1 << 22,

        OutputChannel9 = 1 << 23,

        OutputChannel10 = 1 << 24,

        OutputChannel11 = 1 << 25,

        OutputChannel12 = 1 << 26,

        OutputChannel13 = 1 << 27,

        OutputChannel14 = 1 << 28,

        OutputChannel15 = 1 << 29,

        /// <summary>
        /// The shifts work on int, so 1 &lt;&lt; 30 is the highest bit used; 1 &lt;&lt; 31 would be
        /// negative and sign-extend when widened to ulong.
        /// </summary>
        OutputChannel16 = 1 << 30
    }
}
