using System.Collections.Generic;
using System.Linq;
using CALREFEN.Composables;
using CALREFEN.Driver;

namespace CALREFEN.Toolkit.Composables
{
    /// <summary>
    /// The configuration exposes a multiplicity and a read flag; each unit of multiplicity becomes
    /// one output runtime.
    /// </summary>
    [ComposableType(ComposableKind.TagMappedIOFunction, "TextualOutputChannelTagMappedIOFunction",
        "TextualOutputChannelTagMappedIOFunction")]
    public class TextualOutputChannelTagMappedIOFunction : TagMappedIOFunctionBase, IDynamicMeasurementChannelProvider<ITextualOutputChannel>
    {
        #region Configuration

        /// <summary>
        /// The multiplicity is limited to 1..100 with a default of 1, which bounds how many
        /// runtimes CreateRuntimes produces.
        /// </summary>
        [Property("Multiplicity", "Channel_Multiplicity_Name", "General", "Channel_Multiplicity_Description", 1, 1, 100,
            SortOrder = 2)]
        public int Multiplicity { get; set; }

        [Property("CanRead", "CanRead", "General", "CanReadDescription", DefaultValue = true, SortOrder = 5)]
        public bool CanRead { get; set; }

        #endregion

        /// <summary>
        /// Returns the current text output channels.
        /// </summary>
        /// <param name="context">optional context to decide which nested channels are in the result set</param>
        /// <returns>all current text output channels</returns>
        public ITextualOutputChannel[] GetDynamicChannels(object context = null)
        {
            // Only runtimes that implement the text output interface are returned; the result is
            // empty before the runtimes exist.
            return Runtimes.OfType<ITextualOutputChannel>().ToArray();
        }

        /// <summary>
        ///     Creates the runtime objects for the tag mapped IO function
        /// </summary>
        protected override IEnumerable<TagMappedIOFunctionRuntimeBase> CreateRuntimes(
            TagMappedIOFunctionInitializationContext context)
        {
            //Calculate  the offset, i.e. the number of channels of the same type.
            var offset = context.Configuration.Functions.OfType<TextualOutputChannelTagMappedIOFunction>()
                .TakeWhile(x => x != this).Sum(x => x.Multiplicity);
            // The offset counts only the text output functions that come before this one, so two
            // functions with multiplicities 2 and 3 cover the global numbers 1-2 and 3-5.
            return Enumerable.Range(0, Multiplicity)
                .Select(index => new TextualOutputChannelTagMappedIOFunctionRuntime(this, index, offset));
        }
    }
}
