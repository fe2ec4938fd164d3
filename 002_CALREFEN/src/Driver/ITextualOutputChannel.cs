using CALREFEN.Common.Data;

namespace CALREFEN.Driver
{
    /// <summary>
    /// Textual channel that can be written, e.g. a printer or an output file; it is also a
    /// textual input channel.
    /// </summary>
    public interface ITextualOutputChannel : IDuplexMeasurementChannel<string, TextualChannelData>, ITextualInputChannel
    {
    }
}
