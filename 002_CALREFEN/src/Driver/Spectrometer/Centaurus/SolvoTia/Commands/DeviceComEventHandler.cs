namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands
{
    /// <summary>
    /// Call back method used for device frame rcv event.
    /// Called when a full frame has been received by a currently open communication service.
    /// </summary>
    /// <param name="frame">Received frame without deviceID</param>
    public delegate void DeviceComEventHandler(byte[] frame);
}
