/*
 * Settable identity of a component in a test: its names, its material and serial numbers, and its
 * hardware, electronic and firmware revisions.
 */
namespace EvraFen.QualityData
{
	public interface ITestComponent
	{
		string Identifier { get; set; }

		string Name { get; set; }

		string MaterialNumber { get; set; }

		string SerialNumber { get; set; }

		string HardwareRevision { get; set; }

		string ElectronicRevision { get; set; }

		string FirmwareVersion { get; set; }
	}
}
