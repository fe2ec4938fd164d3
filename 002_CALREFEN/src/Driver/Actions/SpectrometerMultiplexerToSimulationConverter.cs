/*
 * Converts a spectrometer multiplexer. Axiom multiplexers are only flagged as simulated in place.
 * Any other multiplexer has its frames converted and its type changed to "Simulation", and a
 * Centaurus multiplexer also gets a 0-based slot index.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Centaurus;
using CALREFEN.Driver.Spectrometer.Simulation;

namespace CALREFEN.Driver.Actions
{
    [ComposableToSimulationConverterAttribute(ComposableKind.SpectrometerMultiplexer)]
    public class SpectrometerMultiplexerToSimulationConverter : IComposableToSimulationConverter
    {
        public bool IsSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            // Anything that is not a SpectralMultiplexerBase reports false rather than throwing.
            return (composable as SpectralMultiplexerBase)?.IsSimulated ?? false;
        }

        public IComposable ConvertToSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            if (composable is SpectralMultiplexerBase multiplexer)
            {
                // The Axiom multiplexer keeps its own object and only sets its flag, so no frames
                // are converted and no type change happens.
                if (multiplexer is AxiomMultiplexer)
                {
                    multiplexer.IsSimulated = true;
                    return composable;
                }

                // Spectral frames below the multiplexer are handed to the context before the
                // multiplexer itself changes type.
                context.EnsureSimulatedComposable(composable.SearchChildren<SpectralFrameBase>());

                var simulationMultiplexer = (SimSpectrometerMultiplexer)context.ChangeType(multiplexer, "Simulation");

                switch (multiplexer)
                {
                    case CenSpectrometerMultiplexerBase cenMultiplexer:
                        // The Centaurus index is turned into a 0-based slot here, like the module
                        // converter does.
                        simulationMultiplexer.SlotIndex = cenMultiplexer.Index - 1;
                        break;
                }

                return simulationMultiplexer;
            }

            // Only SpectralMultiplexerBase instances can be converted; anything else ends here.
            throw new ComposableException($"{composable.Name} is not a multiplexer");
        }
    }
}
