/*
 * Configurable function that creates one or more digital input channel runtimes and offers them as
 * dynamic measurement channels. CreateRuntimes numbers its channels after those of every digital
 * input function listed before it in the configuration, so channels of all such functions share
 * one continuous numbering.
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
    [ComposableType(ComposableKind.TagMappedIOFunction, "DigitalInputChannelTagMappedIOFunction", "DigitalInputChannelTagMappedIOFunction")]
    public class DigitalInputChannelTagMappedIOFunction : TagMappedIOFunctionBase,
                                                          IDynamicMeasurementChannelProvider<IDigitalInputChannel>
    {
        #region Auto properties

        [Property("Multiplicity", "Channel_Multiplicity_Name", "General", "Channel_Multiplicity_Description", 1, 1, 100, SortOrder = 2)]
        public int Multiplicity { get; set; }

        [Property("BitTags", "DigitalChannel_BitTags_Name", "InputTags", "DigitalChannel_BitTags_Description", DefaultValue = DigitalChannelBitTags.OneBased, SortOrder = 3)]
        public DigitalChannelBitTags BitTags { get; set; }

        /// <summary>
        /// The bit count each runtime uses: it builds one mask per bit and converts the read value
        /// into this many booleans.
        /// </summary>
        [Property("Length", "No. Of Bits", "General", "Number of bits exposed", 8, 1, 32, SortOrder = 4)]
        public int Length { get; set; }

        #endregion
        #region IDynamicMeasurementChannelProvider

        [ExcludeFromCodeCoverage]
        public IDigitalInputChannel[] GetDynamicChannels([SuppressMessage("ReSharper", "UnusedParameter.Global")] object context = null)
        {
            // Returns those runtimes held by the base class that are digital input channels. The
            // context argument is not used.
            return Runtimes.OfType<IDigitalInputChannel>().ToArray();
        }

        #endregion
        #region Implementation

        protected override IEnumerable<TagMappedIOFunctionRuntimeBase> CreateRuntimes(TagMappedIOFunctionInitializationContext context)
        {
            // Offset is the summed Multiplicity of the digital input functions listed before this
            // one. With earlier functions of multiplicity 2 and 3 it is 5, so this function's
            // first channel becomes number 6. If this function is not in the list, every one is
            // summed.
            var offset = context.Configuration.Functions
                                .OfType<DigitalInputChannelTagMappedIOFunction>()
                                .TakeWhile(x => x != this)
                                .Sum(x => x.Multiplicity);

            // Select is deferred, so each enumeration of the result constructs new runtime
            // objects, each given its index and the shared offset.
            return Enumerable.Range(0, Multiplicity)
                             .Select(index => new DigitalInputChannelTagMappedIOFunctionRuntime(this, index, offset));
        }

        #endregion
    }
}
