/*
 * A measurement channel of TextualChannelData that also returns its textual channel parameters,
 * tagged for all usage domains.
 */
using CALREFEN.Common;
using CALREFEN.Common.Attributes;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Driver.Data;

namespace CALREFEN.Driver
{
    public interface ITextualInputChannel : IMeasurementChannel<TextualChannelData>
    {
        [Usage(UsageDomains.All, Tags = new[] { "CALREFEN" })]
        TextualChannelParameter GetTextualChannelParameter();
    }
}
