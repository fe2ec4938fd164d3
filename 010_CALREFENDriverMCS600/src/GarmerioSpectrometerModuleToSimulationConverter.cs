/*
 * Converts a GARMERIO module into a simulated spectrometer module through the base converter and
 * copies SlotIndex across, so the simulation keeps the slot numbering. The cast expects the base
 * converter to return a SimSpectrometerModule.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Actions;
using CALREFEN.Driver.Spectrometer.Simulation;

namespace CALREFEN.Driver.MCS600
{
  [ComposableToSimulationConverter(ComposableKind.SpectrometerModule, new[] { "GARMERIO Module" })]
  public class GarmerioSpectrometerModuleToSimulationConverter : SpectralModuleToSimulationConverter
  {
    public override IComposable ConvertToSimulation(IComposable composable, ConvertToSimulationContext context)
    {
      var newSpecModule = ( SimSpectrometerModule ) base.ConvertToSimulation( composable, context );
      var oldSpecModule = composable as GarmerioSpectrometerModule;
      // Composables that are not GARMERIO modules are returned without any slot being copied.
      if( oldSpecModule != null )
      {
        newSpecModule.SlotIndex = oldSpecModule.SlotIndex;
      }
      return newSpecModule;
    }
  }
}
