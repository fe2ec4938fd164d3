/*
 * Adds writing to a measurement channel: the value is written, then read back from the output
 * channel into LastData without changing ReadCount.
 */
using CALREFEN.Common;
using CALREFEN.Driver;
using CALREFEN.Driver.Data.Positioning;
using CALREFEN.UI.Model;

namespace CALREFEN.GalmeDor.Base
{
	public class ObservableNumericalChannel : ObservableMeasurementChannel
	{
		public INumericalInputChannel NumericalChannel => (INumericalInputChannel)Composable.Composable;

		public void Write(double value)
		{
			// Throws InvalidCastException if the channel is input-only.
			var outputChannel = (INumericalOutputChannel)NumericalChannel;
			outputChannel.Write(value);
			LastData = outputChannel.Read();
		}

		internal ObservableNumericalChannel(ObservableComposable composable)
			: base(composable)
		{ }
	}
}
