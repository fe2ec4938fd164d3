using CALREFEN.Driver.Data;

namespace CALREFEN.Driver
{
    /// <summary>
    /// Defines interface for numerical channel control functions.
    /// </summary>
    public interface INumericalChannelControl
    {
        /// <summary>
        /// Gets the number of registered numerical channels in the device.
        /// </summary>
        /// <returns>number of registered numerical channels in the device.</returns> 
        int GetNumberOfNumericalChannels();

        /// <summary>
        ///  Gets the names of the registered numerical channels in the device
        /// </summary>
        /// <returns>names of the registered numerical channels in the device</returns> 
        string[] GetNumericalChannelNames();

        /// <summary>
        /// Gets the parameters of the specified numerical channel
        /// </summary>
        /// <param name="index">index of the numerical channel</param>
        /// <returns>parameters of the specified numerical channel</returns>
        NumericalChannelParameter GetNumericalChannelParameter(int index);
        
        /// <summary>
        /// Gets the parameters of the specified numerical channel
        /// </summary>
        /// <param name="name">name of the numerical channel</param>
        /// <returns>parameters of the specified numerical channel</returns>
        NumericalChannelParameter GetNumericalChannelParameter(string name);

        /// <summary>
        /// Sets the parameters of the specified numerical channel
        /// </summary>
        /// <param name="numericalChannelParameter">Parameters of the numerical channel</param>
        void SetNumericalChannelParameter(NumericalChannelParameter numericalChannelParameter);

        /// <summary>
        /// Reads the specified numerical channel
        /// </summary>
        /// <param name="index">index of the numerical input channel</param>
        /// <returns>data from the specified numerical channel</returns>
        double ReadNumericalChannel(int index);

        /// <summary>
        /// Reads the specified numerical channel
        /// </summary>
        /// <param name="name">name of the numerical input channel</param>
        /// <returns>data from the specified numerical channel</returns>
        double ReadNumericalChannel(string name);

        /// <summary>
        /// Writes the specified numerical channel
        /// </summary>
        /// <param name="index">index of the numerical channel</param>
        /// <param name="data">data to write</param>
        void WriteNumericalChannel(int index, double data);

        /// <summary>
        /// Writes the specified numerical channel
        /// </summary>
        /// <param name="name">name of the numerical channel</param>
        /// <param name="data">data to write</param>
        void WriteNumericalChannel(string name, double data);
    }
}
