using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Driver;
using CALREFEN.Driver.Data;
using CALREFEN.Toolkit.Interfaces;
using System;

namespace CALREFEN.Toolkit.Composables
{
    /// <summary>
    /// Runtime for a text output channel via a tag mapped IO function.
    /// An instance of this class represents a single text channel of a tag mapped IO function.
    /// </summary>
    internal class TextualOutputChannelTagMappedIOFunctionRuntime : TagMappedIOFunctionRuntimeBase, ITextualOutputChannel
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
        public TextualOutputChannelTagMappedIOFunctionRuntime(TextualOutputChannelTagMappedIOFunction function, int index, int offset)
        {
            Function = function;
            Index = index;
            Offset = offset;

            // The naming rule is the same as for text inputs, so a multiplicity above 1 gives
            // numbered names such as "Name 4".
            Name = Function.Multiplicity == 1 ? Function.Name : FormattableString.Invariant($"{Function.Name} {Index + offset + 1}");
        }

        #region Properties

        /// <summary>
        /// Gets the parent tag mapped IO function for this instance.
        /// </summary>
        public TextualOutputChannelTagMappedIOFunction Function { get; }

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
        /// The value always comes from the function configuration; the setter ignores assignments
        /// so that per-channel changes cannot diverge from it.
        /// </summary>
        public bool CanRead
        {
            get => Function.CanRead;
            set { }
        }

        /// <summary>
        /// Gets the parameters of the text measurement channel of the sensor.
        /// </summary>
        public TextualChannelParameter GetTextualChannelParameter()
        {
            // A function configured with CanRead false produces a parameter whose last flag is
            // set.
            return new TextualChannelParameter(Name, IsInitialized, false, !CanRead);
        }

        /// <summary>
        /// Retrieves the current measurment data for this channel
        /// </summary>
        public TextualChannelData Read()
        {
            // Reading back the output tag follows the same empty-string fallback as the input
            // channel.
            return
                new TextualChannelData(
                    Function.UniqueID,
                    Name,
                    CalrefenDateTime.UtcNow,
                    _tag?.Read() as string ?? string.Empty
                );
        }

        IChannelData IMeasurementChannel.Read()
        {
            return Read();
        }

        public void Write(string data)
        {
            // Writes before tag registration are silently dropped because the tag is still null.
            _tag?.Write(data);
        }

        public void Write(object data)
        {
            _tag?.Write(data);
        }

        #region Private methods

        /// <summary>
        /// Reads tag names from CommConf and opens communication channels for each tag
        /// </summary>
        protected override void RegisterTags()
        {
            var tagName = string.Format(System.Globalization.CultureInfo.InvariantCulture, TagNameFormat, Index + Offset + 1);
            // Output channels use the same "Text[n]" names as inputs but register them as output
            // tags.
            _tag = RegisterOutputTag<string>(tagName);
        }

        #endregion
    }
}
