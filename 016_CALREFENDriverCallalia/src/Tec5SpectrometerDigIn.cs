/*
 * Exposes a two-bit digital input channel read through the first linked frame. Once the base
 * initialisation succeeds, PostSubcomponentsInit allocates the state buffer. Each OnReading then
 * has the frame fill that same buffer and wraps it, with a timestamp, in channel data.
 */
using System;
using System.Linq;
using CALREFEN.Composables;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.Callalia
{

    [ComposableType(ComposableKind.DigitalInputChannel, "CALLALIA Digital In")]
    public class Tec5SpectrometerDigIn :
        DigitalInputChannelBase
    {
        /// <summary>
        /// Available frames
        /// </summary>
        [ComposableLink(ComposableKind.SpectrometerFrame,
            new string[] { "CALLALIA Frame USB", "CALLALIA Frame PCI", "CALLALIA Frame Ethernet",
			"CALLALIA Frame USB Legacy", "CALLALIA Frame PCI Legacy" })]
        public IComposableCollection<ITec5Frame> Frames { get; set; }

        /// <summary>
        /// Only the first linked frame is used, and with no frame linked this is null.
        /// </summary>
        private ITec5Frame Frame
        {
            get
            {
                return Frames.FirstOrDefault();
            }
        }

        /// <summary>
        /// Implementation of interface-defined property
        /// </summary>
        public override Int32 Length { get { return 2; } }

        /// <summary>
        /// Implementation of interface-defined method
        /// </summary>
        public override bool PostSubcomponentsInit()
        {
            // If base initialisation fails, _bitState is never allocated.
            if (!base.PostSubcomponentsInit())
            {
                return false;
            }

            _bitState = new bool[Length];
            return true;
        }

        /// <summary>
        /// Implementation of interface-defined method
        /// </summary>
        /// <returns></returns>
        protected override DigitalChannelData OnReading()
        {
            // A false result becomes an exception, so old bits are never returned as fresh data.
            if (!Frame.ReadDigitalIn(_bitState))
            {
                throw new DataServiceException(UniqueID, "error reading digital input", Name);
            }

            return new DigitalChannelData(UniqueID, Name, CalrefenDateTime.Now, new DigitalArgument(_bitState));
        }

        #region private fields ------------------------------------------------

        /// <summary>
        /// The frame fills this in place on each read, and it is null until initialisation
        /// succeeds.
        /// </summary>
        private bool[] _bitState;

        #endregion
	}
}
