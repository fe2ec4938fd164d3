/*
 * Converts a traversing service by changing its type to "Simulation" and putting the result in its
 * parents' place. IsSimulation just compares the type name.
 */
using CALREFEN.Composables;

namespace CALREFEN.Driver.Actions
{
    [ComposableToSimulationConverterAttribute(ComposableKind.TraversingService)]
    public class TraversingServiceToSimulationConverter : IComposableToSimulationConverter
    {
        public bool IsSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            return composable.ComposableType == "Simulation";
        }

        public IComposable ConvertToSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            var result = context.ChangeType(composable, "Simulation");
            // The result replaces the original composable in its parents.
            ConvertToSimulationContext.ReplaceInParents(result, composable);
            return result;
        }

    }
}
