using CALREFEN.Common.Data;
using CALREFEN.Driver.Spectrometer.Simulation;
using CALREFEN.Driver.TestEquipment;
using Xunit;

namespace Robotics.Tests
{
	public class DriverTests
	{
		/// <summary>
		/// The DIO test equipment over the simulated spectrometer frame: its output configuration
		/// drives bits 1 and 3 of the simulated digital output, and its input configuration reads
		/// them back through the simulated digital input that reuses the output's values.
		/// </summary>
		[Fact]
		public void DioTestEquipment_SetsSimulatedOutputAndReadsItBack()
		{
			var frame = new SimSpectrometerFrame();
			var output = new SimSpectrometerDigitalOutput { BitArrayLength = 8 };
			var input = new SimSpectrometerDigitalInput { BitArrayLength = 8, UseValuesOfDigitalOut = true };
			output.AddLink(frame);
			input.AddLink(frame);
			var dio = new TestEquipmentDioController();
			dio.AddLink(input);
			dio.AddLink(output);
			try
			{
				Assert.True(dio.Init());
				dio.DigitalOutCfg.Values = WordBitMask.Bit1 | WordBitMask.Bit3;
				dio.DigitalInCfg.Values = WordBitMask.Bit1 | WordBitMask.Bit3;

				Assert.False(dio.DigitalInCfg.GetDigitalInput(input));
				dio.DigitalOutCfg.SetDigitalOut(true);
				Assert.Equal(new[] { false, true, false, true, false, false, false, false }, output.Read().Data.Value);
				Assert.True(dio.DigitalInCfg.GetDigitalInput(input));

				dio.DigitalOutCfg.SetDigitalOut(false);
				Assert.False(dio.DigitalInCfg.GetDigitalInput(input));
			}
			finally
			{
				dio.DeInit();
			}
		}
	}
}
