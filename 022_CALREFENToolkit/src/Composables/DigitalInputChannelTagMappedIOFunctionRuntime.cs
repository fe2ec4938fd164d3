/*
 * Runtime for one digital input channel: it registers input tags under "Digital[n]" and, on Read,
 * turns their current values into a bit vector. The function's BitTags setting chooses between one
 * uint tag holding all bits and one boolean tag per bit. RegisterTags fills the field for that
 * mode, and Read consults the same setting to choose which field to use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Data;
using CALREFEN.Toolkit.Interfaces;

namespace CALREFEN.Toolkit.Composables
{
    internal class DigitalInputChannelTagMappedIOFunctionRuntime : TagMappedIOFunctionRuntimeBase, IDigitalInputChannel
    {
        #region Constants

        public const string TagNameFormat = "Digital[{0}]";
        public const string BitNameFormat = "Bit{0}";

        #endregion
        #region Private fields

        private TagMappedCommunicationTag _tag;
        /// <summary>
        /// Keys are single-bit masks (1, 2, 4, ...), one per bit position, each mapped to that
        /// bit's tag.
        /// </summary>
        private Dictionary<uint, TagMappedCommunicationTag> _tags;

        #endregion
        #region Initialization/Termination

        public DigitalInputChannelTagMappedIOFunctionRuntime(DigitalInputChannelTagMappedIOFunction function, int index, int offset)
        {
            Function = function;
            Index = index;
            Offset = offset;
            // With multiplicity 1 the channel takes the function's name. Otherwise it gets a
            // global number: function "In" with offset 5 and index 1 gives "In 7".
            Name = (Function.Multiplicity == 1) ? Function.Name : FormattableString.Invariant($"{Function.Name} {Index + offset + 1}");
        }

        #endregion
        #region IDigitalInputChannel

        [ExcludeFromCodeCoverage]
        public DigitalInputChannelTagMappedIOFunction Function { get; }

        [ExcludeFromCodeCoverage]
        public int Index { get; }

        [ExcludeFromCodeCoverage]
        public int Offset { get; }

        #endregion
        #region IMeasurementChannel

        public int Length => Function.Length;

        public bool InvertForSwivel => false;

        public DigitalChannelParameter GetDigitalChannelParameter() => new DigitalChannelParameter(Name, UniqueID, IsInitialized, DigitalChannelType.INPUT, Function.Length);

        public DigitalChannelData Read()
        {
            DigitalArgument da;
            uint value;

            switch (Function.BitTags)
            {
            case DigitalChannelBitTags.None:
                // A missing tag, or a value that is not a uint, reads as 0.
                value = (_tag?.Read() as uint?) ?? 0;
                break;

            case DigitalChannelBitTags.ZeroBased:
            case DigitalChannelBitTags.OneBased:
                // Adds the mask of each bit whose tag reads exactly true. The masks are distinct
                // powers of two, so the sum equals their OR: bits 0 and 3 set give 1 + 8 = 9.
                // Summing as long avoids overflow before the cast to uint.
                value = (uint)_tags.Sum(x => Equals(true, x.Value?.Read()) ? (long)x.Key : 0);
                break;

            default:
                value = 0;
                break;
            }

            // The value is expanded to a bool array of Function.Length entries. The data carries
            // the function's UniqueID and the current UTC time.
            da = new DigitalArgument(DigitalArgument.ConvertUIntToBoolArray(value, Function.Length));
            return new DigitalChannelData(Function.UniqueID, Name, CalrefenDateTime.UtcNow, da);
        }

        IChannelData IMeasurementChannel.Read() => Read();

        #endregion
        #region TagMappedIOFunctionRuntimeBase

        protected override void RegisterTags()
        {
            // Uses the same global number as the channel name, e.g. "Digital[7]" for index 1 with
            // offset 5.
            var otp = string.Format(CultureInfo.InvariantCulture, TagNameFormat, Index + Offset + 1);

            switch (Function.BitTags)
            {
            case DigitalChannelBitTags.None:
                _tag = RegisterInputTag<uint>(otp);
                break;

            case DigitalChannelBitTags.ZeroBased:
                // ZeroBased names the bits Bit0 to Bit{Length-1}, while OneBased names them Bit1
                // to BitLength. In both modes the first tag maps to mask 1, so only the tag names
                // differ.
                _tags = Enumerable.Range(0, Function.Length)
                                  .ToDictionary(x => 1U << x,
                                                x => RegisterInputTag<bool>(otp, string.Format(CultureInfo.InvariantCulture, BitNameFormat, x)));
                break;

            case DigitalChannelBitTags.OneBased:
                _tags = Enumerable.Range(0, Function.Length)
                                  .ToDictionary(x => 1U << x,
                                                x => RegisterInputTag<bool>(otp, string.Format(CultureInfo.InvariantCulture, BitNameFormat, x + 1)));
                break;
            }
        }

        #endregion
    }
}
