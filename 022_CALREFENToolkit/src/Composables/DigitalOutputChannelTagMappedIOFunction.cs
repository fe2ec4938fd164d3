/*
 * Configurable function that creates one or more digital output channel runtimes and offers them
 * as dynamic measurement channels. It has the same multiplicity, bit-tag and length settings as
 * the input function, plus CanRead. Its offset counts only earlier output functions, so output
 * channels are numbered independently of input channels.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Data;

// ReSharper disable once CheckNamespace
namespace CALREFEN.Toolkit.Composables
{
    [ComposableType(ComposableKind.TagMappedIOFunction, "DigitalOutputChannelTagMappedIOFunction", "DigitalOutputChannelTagMappedIOFunction")]
    public class DigitalOutputChannelTagMappedIOFunction : TagMappedIOFunctionBase,
                                                           IDynamicMeasurementChannelProvider<IDigitalOutputChannel>
    {
        #region Auto properties

        [Property("Multiplicity", "Channel_Multiplicity_Name", "General", "Channel_Multiplicity_Description", 1, 1, 100, SortOrder = 2)]
        public int Multiplicity { get; set; }

        [Property("BitTags", "DigitalChannel_BitTags_Name", "OutputTags", "DigitalChannel_BitTags_Description", DefaultValue = DigitalChannelBitTags.OneBased, SortOrder = 3)]
        public DigitalChannelBitTags BitTags { get; set; }

        [Property("Length", "No. Of Bits", "General", "Number of bits exposed", 8, 1, 32, SortOrder = 4)]
        public int Length { get; set; }

        [Property("CanRead", "CanRead", "General", "CanReadDescription", DefaultValue = true, SortOrder = 5)]
        public bool CanRead { get; set; }

        #endregion
        #region IDynamicMeasurementChannelProvider

        [ExcludeFromCodeCoverage]
        public IDigitalOutputChannel[] GetDynamicChannels([SuppressMessage("ReSharper", "UnusedParameter.Global")] object context = null)
        {
            // Returns those runtimes held by the base class that are digital output channels. The
            // context argument is not used.
            return Runtimes.OfType<IDigitalOutputChannel>().ToArray();
        }

        #endregion
        #region Implementation

        protected override IEnumerable<TagMappedIOFunctionRuntimeBase> CreateRuntimes(TagMappedIOFunctionInitializationContext context)
        {
            // Offset is the summed Multiplicity of the digital output functions listed before this
            // one. One earlier function with multiplicity 4 gives an offset of 4. If this function
            // is not in the list, every one is summed.
            var offset = context.Configuration.Functions
                                .OfType<DigitalOutputChannelTagMappedIOFunction>()
                                .TakeWhile(x => x != this)
                                .Sum(x => x.Multiplicity);

            // Deferred: each enumeration builds fresh runtimes with indices 0 to Multiplicity-1
            // and the shared offset.
            return Enumerable.Range(0, Multiplicity)
                             .Select(index => new DigitalOutputChannelTagMappedIOFunctionRuntime(this, index, offset));
        }

        #endregion
    }
}
