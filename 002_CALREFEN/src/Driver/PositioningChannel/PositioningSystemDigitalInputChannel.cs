/*
 * Digital input channel that reads all inputs of the linked positioning service from offset 0 and
 * wraps the result with this channel's ID and name. Length comes from the last read; before any
 * read it falls back to 16 for a PLC service and 8 for any other.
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
        ComposableKind.DigitalInputChannel,
        "PosSystemDigInChannel",
        "Positioning System Digital Input Channel"
        )]
    public class PositioningSystemDigitalInputChannel : DigitalInputChannelBase
    {
        /// <summary>
        /// Value count of the last read; 0 means no read has happened yet.
        /// </summary>
        private int _length;

        #region Private propeties

        private IPositioningService PositioningService
        {
            get { return PositioningServices.FirstOrDefault(); }
        }

        #endregion

        #region Overriden members of DigitalInputChannelBase

        // ReSharper disable once CollectionNeverUpdated.Global
        // Is Updated in Load Composables. 
        [ComposableLink(ComposableKind.TraversingService, 0, 1, 1)]
        public IComposableCollection<IPositioningService> PositioningServices { get; set; }

        public override int Length
        {
            get
            {
                // Example: once a read returns 12 values, Length is 12 whatever the service type.
                if (_length != 0)
                {
                    return _length;
                }

                return (PositioningService is Plc.PlcPositioningService) ? 16 : 8;
            }
        }

        protected override DigitalChannelData OnReading()
        {
            // Offset of all digital ins.
            const int offset = 0;
            var result = PositioningService.ReadDigitalIns(offset);
            // Cached here so that Length reports the size the hardware actually returned.
            _length = result.Data.Value.Length;
            return new DigitalChannelData(UniqueID, Name, result.TimeStamp, result.Data);
        }

        #endregion
    }
}
