/*
 * Flags set of ten status channels, each a single bit from Channel01 = 1 to Channel10 = 512, so
 * channels combine with bitwise or; for example, Channel01 | Channel03 is 5.
 */
using System;
using System.ComponentModel;

namespace CALREFEN.Toolkit.Product
{
    [Flags]
    public enum StatusChannel
    {
        [Description("StatusChannel_None")]
        None = 0,
        [Description("StatusChannel_Channel01")]
        Channel01 = 1,
        [Description("StatusChannel_Channel02")]
        Channel02 = 2,
        [Description("StatusChannel_Channel03")]
        Channel03 = 4,
        [Description("StatusChannel_Channel04")]
        Channel04 = 8,
        [Description("StatusChannel_Channel05")]
        Channel05 = 16,
        [Description("StatusChannel_Channel06")]
        Channel06 = 32,
        [Description("StatusChannel_Channel07")]
        Channel07 = 64,
        [Description("StatusChannel_Channel08")]
        Channel08 = 128,
        [Description("StatusChannel_Channel09")]
        Channel09 = 256,
        [Description("StatusChannel_Channel10")]
        Channel10 = 512,
        /// <summary>
        /// All is 0x3FF, 1023, the sum of all ten bits. HasFlag(None) is true for any value, so
        /// test for None by comparing with 0.
        /// </summary>
        [Description("StatusChannel_All")]
        All = 0x3FF,
    }
}
