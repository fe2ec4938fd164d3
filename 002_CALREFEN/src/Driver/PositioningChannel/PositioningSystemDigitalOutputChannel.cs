/*
 * Digital output channel backed by the linked positioning service; reads and writes act on all
 * outputs starting at offset 0. Length follows the last successful read. Before that it is 16 for
 * a PLC service, 8 for any other, and 0 when no service is linked. After base initialization
 * succeeds, the channel marks itself initialized and then applies its default output states.
 */
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Data.Positioning;

namespace CALREFEN.Driver.PositioningChannel
{
    [ComposableType(
        ComposableKind.DigitalOutputChannel, 
        "PosSystemDigOutChannel", 
        "Positioning System Digital Output Channel"
        )]
    public class PositioningSystemDigitalOutputChannel : DigitalOutputChannelBase
    {
        private int _length;

        #region Private propeties

        private IPositioningService PositioningService
        {
            get { return PositioningServices.FirstOrDefault(); }
        }

        #endregion

        #region Overriden members of DigitalOutputChannelBase

        // ReSharper disable once CollectionNeverUpdated.Global
        // Is Updated in Load Composables. 
        [ComposableLink(ComposableKind.TraversingService, 0, 1, 1)]
        public IComposableCollection<IPositioningService> PositioningServices { get; set; }

        public override int Length
        {
            get
            {
                if (_length != 0)
                {
                    return _length;
                }

                // Unlike the input channel, this checks for a missing service and reports 0
                // instead of dereferencing it.
                return (PositioningService == null) ? 0 : ((PositioningService is Plc.PlcPositioningService) ? 16 : 8);
            }
        }

        public override bool PostSubcomponentsInit()
        {
            // If the base initialization fails, the channel stays uninitialized and no default
            // states are written.
            if (!base.PostSubcomponentsInit())
            {
                return false;
            }
            IsInitialized = true;

            SetDigitalOutputChannelsDefaultStates();
            return true;
        }

        protected override DigitalChannelData OnReading()
        {
            // Offset of all digital outs.
            const int offset = 0;
            var result = PositioningService.ReadDigitalOuts(offset);

            // A null read is passed on as null and leaves the cached length unchanged.
            if (result == null)
            {
                return null;
            }
            _length = result.Data.Value.Length;
            return new DigitalChannelData(UniqueID, Name, result.TimeStamp, result.Data);
        }

        protected override void OnWriting(DigitalArgument data)
        {
            // Offset of all digital outs.
            const int offset = 0;
            // The written values start at the first output.
            PositioningService.WriteDigitalOut(offset, data);
        }

        #endregion
    }
}
