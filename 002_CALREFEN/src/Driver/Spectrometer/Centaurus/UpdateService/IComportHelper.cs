namespace CALREFEN.Driver.Spectrometer.Centaurus.UpdateService
{
    /// <summary>
    /// Interface for Centaurus COM port helper
    /// </summary>
    public interface IComportHelper
    {
        /// <summary>
        /// Returns the com port names from USB device
        /// </summary>
        /// <param name="VID">Vendor ID ex. 00D7</param>
        /// <param name="PID">Product ID ex. BFC7</param>
        /// <returns>Array of com port names</returns>
        string[] GetCOMPortNames(string VID, string PID);

        /// <summary>
        /// Returns all com port names
        /// </summary>
        /// <returns></returns>
        string[] GetAvailableCOMPortNames();
    }
}
