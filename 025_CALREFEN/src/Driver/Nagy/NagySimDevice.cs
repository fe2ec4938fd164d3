/*
 * Simulated Nagy device. After the base creates its measurement unit and sets NagyMeasurementUnit,
 * it links a simulation channel to that unit and renames it. The base call therefore has to run
 * first.
 */
using CALREFEN.Driver.Collections;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.MeasurementUnits;

namespace CALREFEN.Driver.Nagy
{
    [ComposableType(ComposableKind.MeasurementDevice, "Resistance.NAGYSim", "Resistance.NAGY.NAGYSim")]
    public class NagySimDevice : NagyProfibusDeviceBase
    {
        public NagySimDevice()
        {
        }

        #region DeviceBase

        public override void CreateChildComponents()
        {
            base.CreateChildComponents();

            NagyMeasurementUnit.AddLink(new NagyChannelSimulation(), validate: false);
            NagyMeasurementUnit.Name = "NAGY SRM-50 PB Simulation";
        }

        #endregion
    }
}
