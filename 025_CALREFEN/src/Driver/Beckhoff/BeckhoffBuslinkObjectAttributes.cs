/*
 * Describes Beckhoff bus objects and clamp layouts. BeckhoffBuslinkObjectAttributes adds clamp,
 * port and subkey to the generic bus object attributes, and can clone itself and print a dotted
 * path. BeckhoffClampConfig holds the byte, bit and channel counts of one clamp: the constructor
 * derives byte counts from a port layout, while SetAnalogueParameters and SetDigitalParameters
 * overwrite them from a clamp code. Each of those ends with GetNumberOfChannels, which relies on
 * the type and bit counts already being set.
 */
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver.Core.Helper;
using System;
using CALREFEN.Composables;
using TwinCAT.Ads;

namespace CALREFEN.Driver.Beckhoff
{
	public class BeckhoffBuslinkObjectAttributes : BuslinkObjectAttributes, CALREFEN.Common.ICloneable<BeckhoffBuslinkObjectAttributes>
	{
		public uint ClampNumber { get; set; }
		public uint PortNumber { get; set; }
		public string Subkey { get; set; }

		/// <summary>
		/// Copies the three own properties, then passes the new object to the inherited Copy method
		/// for the remaining fields.
		/// </summary>
		public new BeckhoffBuslinkObjectAttributes Clone()
		{
			var clone = new BeckhoffBuslinkObjectAttributes
			{
				ClampNumber = this.ClampNumber,
				PortNumber = this.PortNumber,
				Subkey = this.Subkey
			};
			Copy(clone);

			return clone;
		}

		public override string ToString()
		{
			// Zero clamp or port numbers and an empty subkey are left out; with clamp 3, port 1
			// and no subkey the result is the base text followed by ".Clamp_3.Port_1".
			string s = base.ToString();
			if (ClampNumber > 0)
				s += $".Clamp_{ClampNumber}";
			if (PortNumber > 0)
				s += $".Port_{PortNumber}";
			if (!string.IsNullOrEmpty(Subkey))
				s += "." + Subkey;
			return s;
		}
	}

	public class BeckhoffClampConfig
	{	
		public BusChannelType ClampType { get; set; }
		public BusDirection ClampDirection { get; set; }
		public uint Clamp { get; set; }
		public uint NumberOfInputBytes { get; set; }
		public uint NumberOfOutputBytes { get; set; }
		public uint NumberOfInBits { get; set; }
		public uint NumberOfOutBits { get; set; }
		public uint InputOffset { get; set; }
		public uint OutputOffset { get; set; }
		public uint NumberOfChannels { get; set; }
		public string Name { get; set; } // Description of clamp

		public uint NumberOfPorts { get; private set; }
		public uint DataByteOffsetInPort { get; private set; }
		public uint NumberOfDataBytesInPort { get; private set; }


		public BeckhoffClampConfig(BusChannelType clampType, uint clamp, uint numberOfPorts, uint dataByteOffsetInPort, uint numberOfDataBytesInPort, BusDirection direction)
		{
			ClampType = clampType;
			// The direction argument only decides which byte count is filled; ClampDirection
			// itself stays None until a Set...Parameters call.
			ClampDirection = BusDirection.None;
			Clamp = clamp;
			NumberOfPorts = numberOfPorts;
			DataByteOffsetInPort = dataByteOffsetInPort;
			NumberOfDataBytesInPort = numberOfDataBytesInPort;
			bool containsInputs = direction == BusDirection.Input || direction == BusDirection.Undefined;
			bool containsOutputs = direction == BusDirection.Output || direction == BusDirection.Undefined;

			// Example: 1 port, offset 0 and 1 data byte with direction Input give 1 input byte and
			// 0 output bytes; Undefined fills both counts, any other direction fills neither.
			uint numberOfBytes = NumberOfPorts * (DataByteOffsetInPort + NumberOfDataBytesInPort);
			NumberOfInputBytes = (uint)(containsInputs ? numberOfBytes : 0);
			NumberOfOutputBytes = (uint)(containsOutputs ? numberOfBytes : 0);

			NumberOfInBits = 0;
			NumberOfOutBits = 0;
			NumberOfChannels = 0;
			InputOffset = 0;
			OutputOffset = 0;
			Name = "KLxxxx";
		}

		public void SetAnalogueParameters(BusDirection direction, uint clampCode, uint index)
		{
			ClampType = BusChannelType.AnalogueClamp;
			ClampDirection = direction;
			uint bytes;
			if (clampCode == 3681)
			{
				bytes = 4;
			}
			else
			{
				// The last decimal digit of the code times two bytes, e.g. code 3064 gives 8
				// bytes, 64 bits and, through GetNumberOfChannels, 4 channels of 16 bits; code
				// 3681 gets 4 bytes and 1 channel of 32 bits. Input and output counts are set
				// equal whatever the direction.
				bytes = (clampCode % 10) * 2;
			}
			NumberOfInputBytes = bytes;
			NumberOfOutputBytes = bytes;
			NumberOfInBits = NumberOfInputBytes * 8;
			NumberOfOutBits = NumberOfInBits;
			GetNumberOfChannels(clampCode);
			Name = $"KL{clampCode}";
			Clamp = index;
		}

		public void SetDigitalParameters(byte responseByte, uint clampCode, uint index)
		{
			ClampType = BusChannelType.DigitalClamp;
			// The low two bits of the code choose the direction: 1 input, 2 output, 0 or 3
			// neither, which leaves every count and the channel count at 0.
			uint bits = clampCode & 3;
			// The low seven bits of the response byte give the bit width; the byte count stays 1
			// whatever the width, and names stop at digit 9, so a width of 12 is named KL1xx9 or
			// KL2xx9.
			uint width = (uint)responseByte & 0x7F;
			NumberOfInputBytes = 0;
			NumberOfOutputBytes = 0;
			NumberOfInBits = 0;
			NumberOfOutBits = 0;
			switch (bits)
			{
				case 1: //KL1xx
					ClampDirection = BusDirection.Input;
					NumberOfInBits = width;
					Name = width < 10 ? $"KL1xx{width}" : "KL1xx9";
					NumberOfInputBytes = 1;
					break;

				case 2: // KL2xx
					ClampDirection = BusDirection.Output;
					NumberOfOutBits = width;
					Name = width < 10 ? $"KL2xx{width}" : "KL2xx9";
					NumberOfOutputBytes = 1;
					break;

				default:
					ClampDirection = BusDirection.None;
					break;
			}
			GetNumberOfChannels(clampCode);
			Clamp = index;
		}

		public void GetNumberOfChannels(uint clampCode)
		{
			var clampType = ClampType;
			if (clampType == BusChannelType.DigitalClamp)
			{
				NumberOfChannels = Math.Max(NumberOfInBits, NumberOfOutBits);
				return;
			}
			if (clampType == BusChannelType.AnalogueClamp)
			{
				if (clampCode == 3681)
				{
					NumberOfChannels = NumberOfInBits / 32;
					return;
				}
				NumberOfChannels = NumberOfInBits / 16;
				return;
			}
			NumberOfChannels = 0;
		}

		public override string ToString()
		{
			if (ClampType == BusChannelType.AnalogueClamp)
			{
				return $"{Name}: {ClampType} clamp {Clamp} with {NumberOfInputBytes} input and {NumberOfOutputBytes} output bytes / {NumberOfChannels} channels";
			}
			return $"{Name}: {ClampType} clamp {Clamp} with {NumberOfInBits} input and {NumberOfOutBits} output bits / {NumberOfChannels} channels";
		}


	}
}
