/*
 * Provides Multiplicity textual input channels through one runtime per index. Each runtime also
 * receives an offset, so channel numbering continues across the same-type functions in the
 * configuration.
 */
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Toolkit.Composables;

namespace CALREFEN.Toolkit.Functions.TextualInputChannel
{
    [ComposableType(ComposableCommonCategory.Function, "TextualInputChannelTagMappedIOFunction", "TextualInputChannelTagMappedIOFunction")]
    public class TextualInputChannelTagMappedIOFunction : TagMappedIOFunctionBase, IDynamicMeasurementChannelProvider<ITextualInputChannel>
    {
        [Property(nameof(Multiplicity), "Channel_Multiplicity_Name", "General", "Channel_Multiplicity_Description", 1, 1, 100, SortOrder = 2)]
        public int Multiplicity { get; set; }

        /// <summary>
        /// The channels are the runtimes that implement the channel interface; the context argument
        /// is not used.
        /// </summary>
        public ITextualInputChannel[] GetDynamicChannels(object context = null)
        {
            return Runtimes.OfType<ITextualInputChannel>().ToArray();
        }

        protected override IEnumerable<TagMappedIOFunctionRuntimeBase> CreateRuntimes(TagMappedIOFunctionInitializationContext context)
        {
            // Sums the Multiplicity of same-type functions listed before this one. For example,
            // earlier functions with 2 and 3 give an offset of 5, and this function's runtimes get
            // indexes 0 to Multiplicity-1 along with that offset.
            var offset = context.Configuration.Functions.OfType<TextualInputChannelTagMappedIOFunction>().TakeWhile(x => x != this).Sum(x => x.Multiplicity);
            return Enumerable.Range(0, Multiplicity).Select(index => new TextualInputChannelTagMappedIOFunctionRuntime(this, index, offset));
        }
    }
}
