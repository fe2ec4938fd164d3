using System;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter
{
	/// <summary>
	/// The following structure describes an entry of a device property list.<br />
	/// Each of these entries describes a device data set. Besides its number and access type it holds the data.<br />
	/// </summary>
	public class DevicePropertyBuffer
	{
		/// <summary>
		/// - zero        - terminates a unit property list
		/// </summary>
		public UInt16 ServiceID { get; set; }

		/// <summary>
		/// Property number, valid [1 .. client defined]
		/// </summary>
		public UInt32 Number { get; set; }

		/// <summary>
		/// - device property  r/o:  <see cref="DevicePropertyEntryAccessType.Read"/> or  <see cref="DevicePropertyEntryAccessType.Visible"/>
		/// - device property  wr:   <see cref="DevicePropertyEntryAccessType.ReadWrite"/>
		/// </summary>
		public byte AccessType { get; set; }

		/// <summary>
		/// - String    - eight bit ASCII string, 20 chars max
		/// - SByte     - signed 8 bit integer
		/// - Byte      - unsigned 8 bit integer
		/// - Int16     - signed 16 bit integer
		/// - UInt16    - unsigned 16 bit integer
		/// - Int32     - signed 32 bit integer
		/// - UInt32    - unsigned 32 bit integer
		/// - Single    - floating point 32 bit value (IEEE)
		/// - Double    - floating point 64 bit value (IEEE)
		/// - ByteArr   - 'byte' array
		/// </summary>
		public byte DataType { get; set; }

		/// <summary>
		/// buffer containing the data
		/// </summary>
		public byte[] Data { get; set; }
	}
}
