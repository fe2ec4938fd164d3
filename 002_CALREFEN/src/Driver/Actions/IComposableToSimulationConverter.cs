using CALREFEN.Composables;

namespace CALREFEN.Driver.Actions
{
    /// <summary>
    /// Contains logic to determine whether a given composable is a simulation (as compared to a status
    /// property simulated flag which might be true erroneously).
    /// </summary>
    public interface IComposableToSimulationConverter
    {
        /// <summary>
        /// Determines whether the given composable is a simulation
        /// </summary>
        bool IsSimulation(IComposable composable, ConvertToSimulationContext context);

        /// <summary>
        /// Converts a given composable to a simulation
        /// </summary>
        IComposable ConvertToSimulation(IComposable composable, ConvertToSimulationContext context);
    }
}
