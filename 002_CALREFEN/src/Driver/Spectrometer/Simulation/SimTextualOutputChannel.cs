/*
 * Simulated textual output channel that keeps the last written string in memory and returns it
 * with the current time on each read.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;

namespace CALREFEN.Driver.Spectrometer.Simulation
{
    [ComposableType(ComposableKind.TextualOutputChannel, "Simulation")]
    public class SimTextualOutputChannel : DuplexMeasurementChannelBase<string, TextualChannelData>, ITextualOutputChannel
    {
        /// <summary>
        /// Starts empty, so a read before any write returns an empty string.
        /// </summary>
        private string _value = string.Empty;

        protected override TextualChannelData OnReading()
        {
            return new TextualChannelData(UniqueID, Name, CalrefenDateTime.Now, _value);
        }

        protected override void OnWriting(string data)
        {
            _value = data;
        }

        public TextualChannelParameter GetTextualChannelParameter()
        {
            return new TextualChannelParameter(Name, IsInitialized, false, !CanRead);
        }
    }
}
