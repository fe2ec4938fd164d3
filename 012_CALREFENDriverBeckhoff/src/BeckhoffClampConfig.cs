/*
 * Describes the process-image layout of one Beckhoff clamp: its type, direction, byte and bit
 * counts, channel count, display name and position. The constructor sizes the clamp from ports and
 * bytes per port. SetAnalogueParameters and SetDigitalParameters overwrite those sizes using a
 * clamp code, and for digital clamps also a response byte. Both end by calling
 * GetNumberOfChannels, which reads ClampType and the bit counts, so it must run after those are
 * set. ToString reports bytes for analog clamps and bits for all other types.
 */
using System;
using System.Linq;

namespace CALREFEN.Driver.Beckhoff
{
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

        public string Name { get; set; }

        public uint NumberOfPorts { get; private set; }

        public uint DataByteOffsetInPort { get; private set; }

        public uint NumberOfDataBytesInPort { get; private set; }

        public BeckhoffClampConfig(BusChannelType clampType, uint clamp, uint numberOfPorts, 
            uint dataByteOffsetInPort, uint numberOfDataBytesInPort, BusDirection direction = BusDirection.None)
        {
            ClampType = clampType;
            ClampDirection = BusDirection.None;
            Clamp = clamp;
            NumberOfPorts = numberOfPorts;
            DataByteOffsetInPort = dataByteOffsetInPort;
            NumberOfDataBytesInPort = numberOfDataBytesInPort;

            // A direction of None counts as both input and output, so the same byte count goes to
            // both sides.
            var isInput = direction == BusDirection.AnalogInput || direction == BusDirection.None;
            var isOutput = direction == BusDirection.AnalogOutput || direction == BusDirection.None;

            // Example: 2 ports, offset 1 and 2 data bytes per port give 2 × (1 + 2) = 6 bytes.
            uint numberOfDataBytes = NumberOfPorts * (DataByteOffsetInPort + NumberOfDataBytesInPort);

            NumberOfInputBytes = isInput ? numberOfDataBytes : 0;
            NumberOfOutputBytes = isOutput ? numberOfDataBytes : 0;

            NumberOfInBits = 0;
            NumberOfOutBits = 0;

            NumberOfChannels = 0;

            InputOffset = 0;
            OutputOffset = 0;

            // A placeholder name until one of the Set methods replaces it.
            Name = "KLxxxx";
        }

        #region public member functions

        public void SetAnalogueParameters(BusDirection direction, uint clampCode, uint index)
        {

            ClampType = BusChannelType.AnalogIO;
            ClampDirection = direction;

            uint numOfAnalogueChannels;

			// AX2000 special clamp code
			if (clampCode == 3681u)
			{
				numOfAnalogueChannels = 4u;
			}
			else
			{
				// Two bytes per channel, with the channel count taken from the last decimal digit
				// of the code. Example: code 3064 gives 4 × 2 = 8 bytes, then 64 bits, then 64 /
				// 16 = 4 channels. Code 3681 gives 4 bytes, 32 bits and 32 / 32 = 1 channel.
				numOfAnalogueChannels = (clampCode % 10) * 2;
			}

            // The same count is used for inputs and outputs, whatever the direction.
            NumberOfInputBytes = numOfAnalogueChannels;
            NumberOfOutputBytes = numOfAnalogueChannels;

            NumberOfInBits = NumberOfInputBytes * 8;
            NumberOfOutBits = NumberOfInBits;

            GetNumberOfChannels(clampCode);

            Name = $"KL{clampCode}";

            Clamp = index;

        }

        public void SetDigitalParameters(byte responseByte, uint clampCode, uint index)
        {
            ClampType = BusChannelType.DigitalIO;

            // The low two bits of the clamp code select the kind: 1 for input, 2 for output, and 0
            // or 3 for neither.
            uint typeCode = clampCode & 0x00000003;

            // The low seven bits of the response byte give the bit count; for example, 0x88 gives
            // 8.
            uint byteControl = (uint)responseByte & 0x0000007f;

            NumberOfInputBytes = 0;
            NumberOfOutputBytes = 0;
            NumberOfInBits = 0;
            NumberOfOutBits = 0;


            switch (typeCode)
            {
                case 1: //Digital Input
                    ClampDirection = BusDirection.AnalogInput;
                    NumberOfInBits = byteControl;
                    // Every count of 10 or more gets the name ending in 9.
                    if (byteControl < 10)
                    {
                        Name = $"KL1xx{byteControl}";
                    }
                    else
                    {
                        Name = "KL1xx9";
                    }

                    // One byte of process data is reserved, whatever the bit count.
                    NumberOfInputBytes = 1;
                    break;
                case 2: //Digital Output
                    ClampDirection = BusDirection.AnalogOutput;
                    NumberOfOutBits = byteControl;
                    if (byteControl < 10)
                    {
                        Name = $"KL2xx{byteControl}";
                    }
                    else
                    {
                        Name = "KL2xx9";
                    }
                    NumberOfOutputBytes = 1;
                    break;
                default:
                    // All sizes stay zero here, so the channel count becomes zero as well.
                    ClampDirection = BusDirection.None;
                    break;
            }

            GetNumberOfChannels(clampCode);
            Clamp = index;
        }

        /// <summary>
        /// Analog clamps count 16 bits per channel, or 32 for code 3681. Digital clamps count one
        /// channel per bit, taking the larger of the input and output bit counts; for example, an
        /// output clamp with 4 bits has 4 channels. Any other type has 0 channels.
        /// </summary>
        public void GetNumberOfChannels(uint clampCode)
        {
            switch (ClampType)
            {
                case BusChannelType.AnalogIO:
                    if (clampCode == 3681u) // AX2000
                    {
                        NumberOfChannels = NumberOfInBits / 32;
                    }
                    else
                    {
                        NumberOfChannels = NumberOfInBits / 16;
                    }
                    break;
                case BusChannelType.DigitalIO:
                    NumberOfChannels = System.Math.Max(NumberOfInBits, NumberOfOutBits);
                    break;
                default:
                    NumberOfChannels = 0;
                    break;

            }
        }

        public override string ToString()
        {
            if (ClampType == BusChannelType.AnalogIO)
            {
                return $"{Name}: {ClampType} clamp {Clamp} with {NumberOfInputBytes} input and {NumberOfOutputBytes} output bytes / {NumberOfChannels} channels";
            }
            else
            {
                return $"{Name}: {ClampType} clamp {Clamp} with {NumberOfInBits} input and {NumberOfOutBits} output bits / {NumberOfChannels} channels";
            }
        }

        #endregion
    }
}
