/*
 * Declares control of a spectral multiplexer: it reports a runtime state and the current channel,
 * switches channels, and maps operation or default behaviours to default channel numbers.
 */
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Attributes;

namespace CALREFEN.Driver
{
    public interface ISpectralMultiplexerControl : IInitializable, IParameterizable, Composables.IComposable
    {
        SpectralMultiplexerRuntimeState RuntimeState { get; }

        [Usage(UsageDomains.Esc2000 | UsageDomains.Esc9000, Tags = new[] { "CALREFEN", "FlashPulsedSignalGenerator", "DisplayChannelIndex" })]
        uint MultiplexerState { get; }

        [Usage(UsageDomains.Esc2000 | UsageDomains.Esc9000, Tags = new[] { "CALREFEN", "FlashPulsedSignalGenerator", "DisplayChannelIndex" })]
        uint ChannelIndex { get; set; }

        [Usage(UsageDomains.Esc2000 | UsageDomains.Esc9000, Tags = new[] { "CALREFEN", "FlashPulsedSignalGenerator", "MuxCanDark" })]
        bool MuxCanDark { get; }

        bool ManualControl { get; set; }

        void Switch();
        uint GetDefaultChannel(SpectralOperationBehavior behaviour);
        uint GetDefaultChannel(SpectralDefaultBehaviour behaviour);
        void SetDefaultChannel(SpectralOperationBehavior behaviour, uint ch);
    }

    /// <summary>
    /// Uninitialized and Unknown are aliases of Undefined and share its value 0, so a state read
    /// back never tells them apart and a switch cannot list them as separate cases.
    /// </summary>
    public enum SpectralMultiplexerRuntimeState
    {
        Undefined,
        Stable,
        Switching,
        // Names callers use for the members above.
        Uninitialized = Undefined,
        Unknown = Undefined
    }
}
