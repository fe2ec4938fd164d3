using System;
using System.Collections.Generic;
using CALREFEN.Common;
using CALREFEN.Common.Reflection;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Collections
{
    /// <summary>
    /// Possible baud rates of NAGY hardware via RS232
    /// </summary>
    [Serializable]
    [ReflectionKnownType]
    public enum NAGYBaudRates
    {
        /// <summary>
        /// 9600 bit/s
        /// </summary>
        [System.ComponentModel.Description("9600 bit/s")]
        A9600 = 9600,
        /// <summary>
        /// 19200 bit/s
        /// </summary>
        [System.ComponentModel.Description("19200 bit/s")]
        B19200 = 19200,
        /// <summary>
        /// 38400 bit/s
        /// </summary>
        [System.ComponentModel.Description("38400 bit/s")]
        C38400 = 38400
    }

    /// <summary>
    /// Interface for nagy hardware
    /// </summary>
    public interface INagySerialHardwareInterface : IComposable, IInitializable
    {
        /// <summary>
        /// Receives a single line of a response to a command given to the hardware.
        /// </summary>
        /// <returns>the received string</returns>
        string ReceiveSingle();

        /// <summary>
        /// Sends a command to the connected hardware, additionally makes a log entry
        /// </summary>
        /// <param name="command">command not including newline terminator (will be appended automatically)</param>
        /// <returns>true if the hardware echoed the sent string</returns>
        INagySerialHardwareInterface Send(string command);

        /// <summary>
        /// Skips all non empty lines
        /// </summary>
        INagySerialHardwareInterface SkipLine();

        /// <summary>
        /// Waits for multiple lines of a response to a command given to the hardware.
        /// </summary>
        IEnumerable<string> ReceiveMultipleLines(int timeoutMs);

        /// <summary>
        /// Waits for a string that usually is - with some Nagy specifics - echoed back from the hardware after a command has been sent
        /// </summary>
        INagySerialHardwareInterface WaitForEcho(string echo);
    }
}
