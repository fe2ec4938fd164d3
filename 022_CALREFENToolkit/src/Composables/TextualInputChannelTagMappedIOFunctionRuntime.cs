using System;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Driver;
using CALREFEN.Driver.Data;
using CALREFEN.Toolkit.Functions.TextualInputChannel;
using CALREFEN.Toolkit.Interfaces;

namespace CALREFEN.Toolkit.Composables
{
    /// <summary>
    /// Runtime for a text input channel via a tag mapped IO function.
    /// An instance of this class represents a single text input channel of a tag mapped IO function.
    /// </summary>
    internal class TextualInputChannelTagMappedIOFunctionRuntime : TagMappedIOFunctionRuntimeBase, ITextualInputChannel
    {
        /// <summary>
        /// Format string for the tag names of the text inputs.
        /// Must contain the tokens {0}, where it expects the index number (1-based).
        /// Allowed index values are in the range [1..CommConf.NumberOfTextValues].
        /// </summary>
        public const string TagNameFormat = "Text[{0}]";

        #region Fields

        /// <summary>
        /// Tag used for the communication with the connector board
        /// </summary>
        private TagMappedCommunicationTag _tag;

        #endregion

        /// <summary>
        /// Instantiate a new runtime instance
        /// </summary>
        /// <param name="function">Tag mapped IO function configuration</param>
        /// <param name="index">0-based index in the channel list of the tag mapped IO function configuration</param>
        /// <param name="offset">Sum of the multiplicity values of previous channel lists within the configuration</param>
        public TextualInputChannelTagMappedIOFunctionRuntime(TextualInputChannelTagMappedIOFunction function, int index, int offset)
        {
            Function = function;
            Index = index;
            Offset = offset;

            // With a multiplicity of 1 the channel keeps the plain function name; otherwise it
            // gets a 1-based global number, e.g. index 2 with offset 3 gives "Name 6".
            Name = Function.Multiplicity == 1 ? Function.Name : FormattableString.Invariant($"{Function.Name} {Index + offset + 1}");
        }

        #region Properties

        /// <summary>
        /// Gets the parent tag mapped IO function for this instance.
        /// </summary>
        public TextualInputChannelTagMappedIOFunction Function { get; }

        /// <summary>
        /// Gets the 0-based index in the channel list of the tag mapped IO function configuration.
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// Gets the sum of the multiplicity values of previous channel lists within the configuration.
        /// </summary>
        public int Offset { get; }

        #endregion

        /// <summary>
        /// Gets the parameters of the text measurement channel of the sensor.
        /// </summary>
        public TextualChannelParameter GetTextualChannelParameter()
        {
            // The third argument marks this as an input channel; the output runtime passes false
            // here.
            return new TextualChannelParameter(Name, IsInitialized, true);
        }

        /// <summary>
        /// Retrieves the current measurment data for this channel
        /// </summary>
        public TextualChannelData Read()
        {
            // An unregistered tag or a non-string tag value reads as an empty string, so callers
            // never get null text.
            return
                new TextualChannelData(
                    Function.UniqueID,
                    Name,
                    CalrefenDateTime.UtcNow,
                    _tag?.Read() as string ?? string.Empty
                );
        }

        /// <summary>
        /// The explicit interface member lets the base measurement interface return the typed text
        /// data.
        /// </summary>
        IChannelData IMeasurementChannel.Read()
        {
            return Read();
        }

        #region Private methods

        /// <summary>
        /// Reads tag names from CommConf and opens communication channels for each tag
        /// </summary>
        protected override void RegisterTags()
        {
            // The tag number matches the channel name numbering: offset 3 and index 0 address
            // "Text[4]", so channels of different functions never share a tag.
            var tagName = string.Format(System.Globalization.CultureInfo.InvariantCulture, TagNameFormat, Index + Offset + 1);
            _tag = RegisterInputTag<string>(tagName);
        }

        #endregion
    }
}
