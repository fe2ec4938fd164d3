using System.Linq;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Driver.TTiPowerSupply;

namespace CALREFEN.Driver.Actions
{
    /// <summary>
    ///     Converts TTi power supply into the corresponding simulation implementation.
    /// </summary>
    [ComposableToSimulationConverter(ComposableKind.NumericalInputChannel, "TTiPowerSupplyNiChannel")]
    public class TTiPowerSupplyChannelToSimulationConverter : IComposableToSimulationConverter
    {
        /// <summary>
        ///     Finds out whether the TTi power channel is or contains a simulated power supply.
        /// </summary>
        /// <param name="composable">The output channel.</param>
        /// <param name="context">Context for replacing existing hardware drivers by simulation instances.</param>
        /// <returns>True if the modified output channel belongs to a sim. power supply. False otherwise.</returns>
        public bool IsSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            if (composable is TTiPowerSupplyChannel channel)
            {
                // Only the first interface decides the result; a channel with no interfaces counts
                // as not simulated.
                var powerSupply = channel.Interfaces.FirstOrDefault();
                return powerSupply?.IsSimulated ?? false;
            }

            return false;
        }

        public IComposable ConvertToSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            // Every TTi power supply interface below this channel is swapped for a simulated one,
            // while the channel object itself is returned unchanged.
            context.EnsureSimulatedComposable(composable.SearchChildren<TTiPowerSupplyInterface>());
            return composable;
        }
    }
}
