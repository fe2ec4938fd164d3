/*
 * Defines the NAGY device reached over an RS-232 serial port. ComPort and Baudrate hold no state
 * of their own. Both read and write the NagyRS232HardwareInterface under the first resistance
 * unit's first NAGYSerialChannel, which CreateChildComponents creates. DeviceInfo shows the device
 * address.
 */
using System.Linq;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver;
using CALREFEN.Driver.Collections;

namespace CALREFEN.Driver.Nagy
{
	[ComposableType(ComposableKind.Device, "Resistance.NAGY.NAGYRS232")]
	public class NagyRS232Device : NagySerialDeviceBase
	{
		[Property("DeviceInfo", "DeviceInfo", DeviceConstants.Category.General,
			"DeviceInfo_Description", IsReadonly = true, IsPersisted = false)]
		public override string DeviceInfo => DeviceAddress;


		[Property("ComPort", "COM Port", DeviceConstants.Category.General,
			"Defines the COM port used for communition with the device.", "COM1")]
		public string ComPort
		{
			// Returns an empty string at the first missing link in the unit, channel and interface
			// chain.
			get {
				if (MeasurementUnits == null) return "";
				var m = MeasurementUnits.OfType<IResistanceMeasurementUnit>().FirstOrDefault();
				if (m == null) return "";
				var ch = m.NumericalChannels.OfType<NAGYSerialChannel>().FirstOrDefault();
				if (ch == null) return "";
				var ni = ch.SerialInterfaces.OfType<NagyRS232HardwareInterface>().FirstOrDefault();
				return ni != null? ni.ComPort : "";
			}
			// With no interface in place the assigned port is dropped, so it only sticks after the
			// children exist.
			set {
				if (MeasurementUnits == null) return;
				var m = MeasurementUnits.OfType<IResistanceMeasurementUnit>().FirstOrDefault();
				if (m == null) return;
				var ch = m.NumericalChannels.OfType<NAGYSerialChannel>().FirstOrDefault();
				if (ch == null) return;
				var ni = ch.SerialInterfaces.OfType<NagyRS232HardwareInterface>().FirstOrDefault();
				if (ni != null) ni.ComPort = value;
			}
		}

		[Property("Baudrate", "Baud rate", DeviceConstants.Category.General,
			"Defines the baud rate used for communication with the device.", NAGYBaudRates.Baud9600)]
		public NAGYBaudRates Baudrate
		{
			// Falls back to 9600 baud, the attribute default, whenever the interface cannot be
			// reached.
			get {
				if (MeasurementUnits == null) return NAGYBaudRates.Baud9600;
				var m = MeasurementUnits.OfType<IResistanceMeasurementUnit>().FirstOrDefault();
				if (m == null) return NAGYBaudRates.Baud9600;
				var ch = m.NumericalChannels.OfType<NAGYSerialChannel>().FirstOrDefault();
				if (ch == null) return NAGYBaudRates.Baud9600;
				var ni = ch.SerialInterfaces.OfType<NagyRS232HardwareInterface>().FirstOrDefault();
				return ni != null? ni.Baudrate : NAGYBaudRates.Baud9600;
			}
			// As with ComPort, a value set before the interface exists is lost.
			set {
				if (MeasurementUnits == null) return;
				var m = MeasurementUnits.OfType<IResistanceMeasurementUnit>().FirstOrDefault();
				if (m == null) return;
				var ch = m.NumericalChannels.OfType<NAGYSerialChannel>().FirstOrDefault();
				if (ch == null) return;
				var ni = ch.SerialInterfaces.OfType<NagyRS232HardwareInterface>().FirstOrDefault();
				if (ni != null) ni.Baudrate = value;
			}
		}
		
		public NagyRS232Device()
			: base()
		{
		}
		
		public override void CreateChildComponents()
		{
			// Creates the serial interface that ComPort and Baudrate forward to.
			CreateChildren(new NagyRS232HardwareInterface(), false);
		}	
	}
}
