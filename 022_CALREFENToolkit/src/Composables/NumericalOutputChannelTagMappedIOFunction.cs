/*
 * Exposes a configurable number of numeric output channels, each backed by one double output tag
 * named "Scalar[n]". When the base class initializes, CreateRuntimes builds one runtime per
 * channel. Each runtime's tag number is shifted by the total Multiplicity of the functions of this
 * type listed before it in the configuration, so numbering continues across functions.
 * GetDynamicChannels hands those runtimes out as channels. Reads return the tag's current double,
 * and writes go straight to the tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Data;
using CALREFEN.Toolkit.Composables;
using CALREFEN.Toolkit.Interfaces;

using Logger = CALREFEN.Common.Logging.Logger;

namespace CALREFEN.Toolkit.Composables
{
    [ComposableTypeAttribute(ComposableKind.DriverComponent, "NumericalOutputChannelTagMappedIOFunction", "NumericalOutputChannelTagMappedIOFunction")]
    public class NumericalOutputChannelTagMappedIOFunction:TagMappedIOFunctionBase,IDynamicMeasurementChannelProvider<INumericalOutputChannel>
    {
        #region Public Properties

        [Property("Multiplicity", "Channel_Multiplicity_Name", "General", "Channel_Multiplicity_Description", 1, 1, 100, SortOrder =2)]
        public int Multiplicity { get; set; }

        [Property("CanRead", "CanRead", "General", "CanReadDescription", DefaultValue = true, SortOrder = 5)]
        public bool CanRead { get; set; }
        #endregion

        #region IDynamicMeasurementChannelProvider

        public INumericalOutputChannel[] GetDynamicChannels(object context = null)
        {
            // Runtimes is filled only in PreSubcomponentsInit, so before initialization this
            // returns an empty array.
            return Runtimes.OfType<INumericalOutputChannel>().ToArray();
        }
        #endregion

        #region Protected Methods
        protected override IEnumerable<TagMappedIOFunctionRuntimeBase> CreateRuntimes(TagMappedIOFunctionInitializationContext context)
        {
            // TakeWhile stops at this instance, so only earlier functions count. Example:
            // functions A (Multiplicity 3) and B (2) precede this one, so offset is 5 and this
            // function's runtimes use Scalar[6], Scalar[7] and so on.
            var offset = context.Configuration.Functions.OfType<NumericalOutputChannelTagMappedIOFunction>().TakeWhile(x => x != this).Sum(x => x.Multiplicity);
            return Enumerable.Range(0, Multiplicity).Select(index => new NumericalOutputChannelTagMappedIOFunctionRuntime(this, index, offset));
        }
        #endregion
    }

    internal class NumericalOutputChannelTagMappedIOFunctionRuntime : TagMappedIOFunctionRuntimeBase, INumericalOutputChannel
    {
        #region Fields
        public const string TagNameFormat = "Scalar[{0}]";
        private TagMappedCommunicationTag _tag;
        #endregion

        #region ctor
        public NumericalOutputChannelTagMappedIOFunctionRuntime(NumericalOutputChannelTagMappedIOFunction function, int index, int offset)
        {
            Function = function;
            Index = index;
            Offset = offset;
            // A single channel keeps the plain function name. Otherwise the number includes the
            // offset, so index 0 with offset 5 gives "Name 6", matching the tag number.
            Name = Function.Multiplicity == 1 ? Function.Name : $"{Function.Name} {Index + offset + 1}";
        }
        #endregion

        #region Public Methods
        public NumericalOutputChannelTagMappedIOFunction Function { get; }

        public int Index { get; }

        public int Offset { get; }

        /// <summary>
        /// The setter discards its value; the flag always comes from the owning function's
        /// configuration.
        /// </summary>
        public bool CanRead { get => Function.CanRead; set { } }

        public NumericalMeasurementType MeasurementType => NumericalMeasurementType.All;

        public NumericalChannelParameter GetNumericalChannelParameter()
        {
            return new(Name, IsInitialized, false, !CanRead, MeasurementType, ExtendedChannelType.None);
        }

        public NumericalChannelData Read()
        {
            return new NumericalChannelData(
                Function.UniqueID, 
                Name, 
                MeasurementType,
                CalrefenDateTime.UtcNow,
                _tag?.Read() is double value ? value : 0);
        }

        IChannelData IMeasurementChannel.Read()
        {
            return Read();
        }

        public void Write(double data)
        {
            // Boxes the value so both overloads share one write path.
            Write((object)data);
        }

        public void Write(object data)
        {
            // If tag registration failed, _tag is null and the write is silently dropped.
            _tag?.Write(data);
        }
        #endregion

        #region Protected Method
        protected override void RegisterTags()
        {
            // Uses the invariant culture and a 1-based number, so Index 0 with Offset 5 gives
            // "Scalar[6]".
            var name = string.Format(System.Globalization.CultureInfo.InvariantCulture, TagNameFormat, Index + Offset + 1);
            _tag = RegisterOutputTag<double>(name);
        }
        #endregion
    }
}
