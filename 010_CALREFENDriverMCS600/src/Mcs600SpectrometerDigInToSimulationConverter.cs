/*
 * Reuses the Centaurus digital-input simulation converter for the MCS600 digital input type.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Actions;

namespace CALREFEN.Driver.MCS600
{
  [ComposableToSimulationConverter(ComposableKind.DigitalInputChannel, Mcs600ComposableHelper.SpectrometerMcs600DigInType)]
  public class Mcs600SpectrometerDigInToSimulationConverter : CentaurusDigitalInputChannelToSimulationConverter
  {
  }
}
