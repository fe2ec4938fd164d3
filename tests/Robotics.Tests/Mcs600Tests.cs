using System.Linq;
using CALREFEN.Common.Constants;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.MCS600.Devices;
using Xunit;

namespace Robotics.Tests
{
    public class Mcs600Tests
    {
        /// <summary>
        /// An MCS600 device configuration in an equipment is converted to
        /// simulation (the device's own "Convert to simulation" action) and measured through its unit.
        /// </summary>
        [Fact]
        public void Mcs600Device_ConvertedToSimulation_MeasuresDarkAndSample()
        {
            CALREFEN.Framework.Initialize();
            // The program loads the driver plug-in into the framework's type cache, so its converters are found.
            CALREFEN.Common.Reflection.ReflectionCache.Add(typeof(Mcs621SingleBeamDevice).Assembly);
            var device = new Mcs621SingleBeamDevice();
            var equipment = new Equipment();
            Equipment.AddDevice(equipment, device, true);

            Assert.True(device.ConvertToSimulation().IsSuccessful);
            var simulated = equipment.Devices.Single();
            simulated.Init();
            var unit = simulated.GetChildComponents().OfType<ISpectralMeasurementUnit>().First();

            unit.ApplyParameter();
            unit.OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
            var dark = unit.Read().GetSpectralChannelDataArray();
            unit.OperationBehaviour = SpectralOperationBehavior.SampleMeasurementBehaviour;
            var sample = unit.Read().GetSpectralChannelDataArray();

            Assert.NotEmpty(sample);
            Assert.Equal(dark.Length, sample.Length);
            Assert.All(sample, c => Assert.NotEmpty(c.Data.Data));
        }
    }
}
