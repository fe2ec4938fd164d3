/*
 * Stops a running measurement as a set-only command that sends StopMode as two bytes. The reply's
 * first two bytes are written back into StopMode. A measurement-already-running status in the low
 * byte is turned into Ok before the completion event is set.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerMeasurement
{
    [Command("StopMeasCmd", "StopMeasCmd", "SpectrometerMeasurement", "Stops the measurment in the given stop mode.")]
    public class StopMeasCmd : DeviceCmdBase
    {

        [Property("StopMode", "StopMode", "Parameter", @"Gets or sets the stop mode.
            Bit 0: Soft/Hard Stop: 0 = finish running measurement and stop; 1 = stop running measurement immediately
            Bit 1: Keep/Delete Result: 0 = keep result in buffer; 1 = clear buffer")]
        public ushort StopMode { get; set; }


        #region constructor

        public StopMeasCmd()
        {
            CmdNr = 0xB0;
            CmdSubNr = 0x05;

            CmdClassSet = 0x19;
            IsSetCmd = true;
            GetCmdBehaviourPossible = false;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;

            // 0b11 sets bits 0 and 1, which the property text describes as stopping immediately
            // and clearing the result buffer.
            StopMode = 0b11;
        }

        #endregion constructor


        #region methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // StopMode is sent as two bytes without checking IsSetCmd, because get behaviour is
            // disabled.
            _deviceComProtocol.Data = BitConverter.GetBytes(StopMode);
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length < 2)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }
            StopMode = BitConverter.ToUInt16(dcp.Data, 0);

            // Only the low byte of Status is compared. The remap comes before the event is set, so
            // a woken caller already sees Ok.
            if ((Status & 0xFF) == (int)Centaurus.SolvoTia.StatusCodeType.ErrorMeasurementAlreadyRunning)
            {
                Status = (int)StatusCodeType.Ok; // To keep compatibility with OLE-DLL.
            }
            _dataReceivingFinished.Set();
        }

        #endregion methods
    }
}
