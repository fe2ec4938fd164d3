/*
 * Digital channel reading DigitalChannelData, with a length, its channel parameters and a swivel
 * inversion flag.
 */
using CALREFEN.Common.Data;
using CALREFEN.Common;
using CALREFEN.Driver.Data;

namespace CALREFEN.Driver
{
    public interface IDigitalInputChannel : IMeasurementChannel<DigitalChannelData>
    {

        int Length { get; }

        DigitalChannelParameter GetDigitalChannelParameter();

        bool InvertForSwivel { get; }
    }
}
