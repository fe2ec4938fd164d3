/*
 * Enables TCP keep-alive on a socket and passes its timing to the KeepAliveValues I/O control as
 * three 32-bit little-endian values: on/off, time and interval.
 */
using System;
using System.Net.Sockets;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia
{
public static class SocketExtensions
    {
        const int BytesPerLong = 4; // 32 / 8
        const int BitsPerByte = 8;

        /// <summary>
        /// Returns false only when a SocketException occurs; any other exception reaches the
        /// caller.
        /// </summary>
        public static Boolean SetKeepAlive(this Socket socket, UInt64 time, UInt64 interval)
        {
            try
            {
                // Array to hold input values.
                var input = new[]
                {
                    (time == 0 || interval == 0) ? 0UL : 1UL, // on or off
                    time,
                    interval
                };

                // Pack input into byte struct.
                byte[] inValue = new byte[3 * BytesPerLong];
                // Only the low 32 bits of each value are kept; a time of 5000 (0x1388) becomes the
                // bytes 88 13 00 00.
                for (int i = 0; i < input.Length; i++)
                {
                    inValue[i * BytesPerLong + 3] = (byte)(input[i] >> ((BytesPerLong - 1) * BitsPerByte) & 0xff);
                    inValue[i * BytesPerLong + 2] = (byte)(input[i] >> ((BytesPerLong - 2) * BitsPerByte) & 0xff);
                    inValue[i * BytesPerLong + 1] = (byte)(input[i] >> ((BytesPerLong - 3) * BitsPerByte) & 0xff);
                    inValue[i * BytesPerLong + 0] = (byte)(input[i] >> ((BytesPerLong - 4) * BitsPerByte) & 0xff);
                }

                // Create var for out value.
                byte[] outValue = BitConverter.GetBytes(0);

                // Write SIO_VALS to Socket IOControl.
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                // The option and the control are both set; passing 0 for time or interval writes
                // an off flag into the structure.
                socket.IOControl(IOControlCode.KeepAliveValues, inValue, outValue);
            }
            catch (SocketException e)
            {
                // The error goes to the console and not to the application log.
                Console.WriteLine("Failed to set keep-alive: {0} {1}", e.ErrorCode, e);

                return false;
            }

            return true;
        }
    }
}
