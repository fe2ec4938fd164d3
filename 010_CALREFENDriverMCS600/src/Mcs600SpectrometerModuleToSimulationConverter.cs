/*
 * Converts an MCS600 module into a simulated spectrometer module. The base converter builds the
 * simulation, and when the source is an Mcs600SpectrometerModule its slot and module indices are
 * copied across.
 */
namespace CALREFEN.Driver.MCS600
{
  using CALREFEN.Composables;
  using CALREFEN.Driver.Actions;
  using CALREFEN.Driver.Spectrometer.Simulation;

  [ComposableToSimulationConverter(ComposableKind.SpectrometerModule, new[] { "MCS600|CORONA PLUS Module" })]
  public class Mcs600SpectrometerModuleToSimulationConverter : SpectralModuleToSimulationConverter
  {
    public override IComposable ConvertToSimulation(IComposable composable, ConvertToSimulationContext context)
    {
      var sim = (SimSpectrometerModule)base.ConvertToSimulation(composable, context);
      var mcs = composable as Mcs600SpectrometerModule;
      if (mcs != null)
      {
        sim.ModuleIndex = mcs.ModuleIndex;
        sim.SlotIndex = mcs.SlotIndex;
      }

      return sim;
    }
  }
}
