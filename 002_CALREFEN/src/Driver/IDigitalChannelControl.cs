using CALREFEN.Common.Data;
using CALREFEN.Driver.Data;

namespace CALREFEN.Driver
{
    /// <summary>
    /// Defines interface for digital channel control functions
    /// </summary>
    public interface IDigitalChannelControl
    {
        /// <summary>
        /// Returns the number of registered digital channels in the device
        /// </summary>
        /// <returns>returns the number of registered digital channels in the device</returns>
        int GetNumberOfDigitalChannels();

        /// <summary>
        /// Returns the names of the registered digital channels in the device
        /// </summary>
        /// <returns>Returns the names of the registered digital channels in the device</returns>
        string[] GetDigitalChannelNames();

        /// <summary>
        /// Returns the parameters of the specified digital channel
        /// </summary>
        /// <param name="index">index of the digital channel</param>
        /// <returns>parameters of the specified digital channel</returns>
        DigitalChannelParameter GetDigitalChannelParameter(int index);

        /// <summary>
        /// Returns the parameters of the specified digital channel
        /// </summary>
        /// <param name="name">name of the digital channel</param>
        /// <returns>parameters of the specified digital channel</returns>
        DigitalChannelParameter GetDigitalChannelParameter(string name);

        /// <summary>
        /// Sets the parameters of the specified digital channel
        /// </summary>
        /// <param name="digitalChannelParameter">Parameters of the digital channel</param>
        void SetDigitalChannelParameter(DigitalChannelParameter digitalChannelParameter);

        /// <summary>
        /// Reads the specified digital channel
        /// </summary>
        /// <param name="index">index of the digital input channel</param>
        /// <returns>data from the specified digital channel</returns>
        DigitalArgument ReadDigitalChannel(int index);

        /// <summary>
        /// Reads the specified digital channel
        /// </summary>
        /// <param name="name">name of the digital input channel</param>
        /// <returns>data from the specified digital channel</returns>
        DigitalArgument ReadDigitalChannel(string name);

        /// <summary>
        /// Writes the specified digital channel
        /// </summary>
        /// <param name="index">index of the digital channel</param>
        /// <param name="data">data to write</param>
        void WriteDigitalChannel(int index, DigitalArgument data);

        /// <summary>
        /// Writes the specified digital channel
        /// </summary>
        /// <param name="name">name of the digital channel</param>
        /// <param name="data">data to write</param>
        void WriteDigitalChannel(string name, DigitalArgument data);
    }
}
