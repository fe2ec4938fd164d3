/*
 * Drives a Hilscher Profibus PCI card through the native calls in HilscherRTCW, using CardIndex as
 * the device number. PostSubcomponentsInit opens the driver, initializes the board and sets the
 * host ready. It stops with a logged exception at the first nonzero return code.
 * PreSubcomponentsDeInit, Close and Dispose undo these steps in reverse order. Send and
 * SendReceive share one locked private routine that copies the data through unmanaged buffers for
 * DevExchangeIO. slaveId is not used, and looking up a slave offset is not supported.
 */
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using System;
using System.Runtime.InteropServices;

namespace CALREFEN.Driver.Hilscher
{
    [ComposableType(ComposableKind.BusInterface, "Hilscher CIF 50-PB")]
    public class HilscherProfibusInterface : ParameterizableBase, IProfibusDevice
    {
        private readonly object _syncSendReceive = new object();
        private bool _isInitialized;

        [Property("CardIndex",
            displayName: "Card Index",
            category: "Profibus Interface Configuration",
            description: "Profibus PCI Card Index",
            defaultValue: (ushort)0)]
        public ushort CardIndex { get; set; }


        public override void Dispose()
        {
            // DeInitInternal returns early when the card was never opened, so this catch matters
            // only when a native call cannot load its library. In either case Dispose still
            // reaches base.Dispose.
            try
            {
                DeInitInternal(CardIndex);
            }
            catch (DllNotFoundException)
            {
                // No CIF Driver Dll, so OK
            }

            base.Dispose();
        }

        private static string GetHilscherApiErrorString(short errorCode)
        {
            switch (errorCode)
            {
                // Only -30 gets a readable text; any other code is reported as its number, so -5
                // becomes "-5".
                case -30:
                    return
                        "The device driver could not be opened.\r\nMake sure PCI Board and device drivers are installed!";
            }
            return errorCode.ToString();
        }

        private bool InitInternal(ushort devNumber)
        {
            short returnValue = 0;

            if (!_isInitialized)
            {
                Logger.Information(Name, "Initializing " + Name);
                // Each step needs the one before it. A nonzero result stops the sequence with an
                // exception and leaves _isInitialized false.
                returnValue = HilscherRTCW.DevOpenDriver(devNumber);

                if (returnValue != 0)
                {
                    var txt = String.Format("Unable to initialize Hilscher Driver. Error: {0}".Localize(), GetHilscherApiErrorString(returnValue));
                    Logger.Error(Name, txt);
                    throw new Exception(txt);
                }

                returnValue = HilscherRTCW.DevInitBoard(devNumber, IntPtr.Zero);

                if (returnValue != 0)
                {
                    var txt = String.Format("Unable to initialize Hilscher Board. Error: {0}".Localize(), GetHilscherApiErrorString(returnValue));
                    Logger.Error(Name, txt);
                    throw new Exception(txt);
                }
                returnValue = HilscherRTCW.DevSetHostState(devNumber, (ushort) HilscherRTCW.HostMode.HOST_READY, 0);

                if (returnValue != 0)
                {
                    var txt = String.Format("Unable to enable Hilscher Board. Error: {0}".Localize(), GetHilscherApiErrorString(returnValue));
                    Logger.Error(Name, txt);
                    throw new Exception(txt);
                }

                _isInitialized = true;
            }
            return _isInitialized;
        }

        private void DeInitInternal(ushort devNumber)
        {
            if (!_isInitialized)
                return;

            try
            {
                Logger.Information(Name, "Deinitializing " + Name);
                // The board is exited before the driver is closed, as DevCloseDriver's own notes
                // require. Return codes are not checked here, and the finally block clears the
                // flag even if a call throws.
                HilscherRTCW.DevSetHostState(devNumber, (ushort) HilscherRTCW.HostMode.HOST_NOT_READY, 0);
                HilscherRTCW.DevExitBoard(devNumber);
                HilscherRTCW.DevCloseDriver(devNumber);
            }
            finally
            {
                _isInitialized = false;
            }
        }

        private static void SendReceive(ushort devNumber, byte[] inputData, ref byte[] outputData, int offsetAddress)
        {
            // The unmanaged buffers match the managed array sizes exactly, so an empty receive
            // array yields a zero-size buffer.
            var inputBuffer = Marshal.AllocHGlobal(inputData.Length);
            var outputBuffer = Marshal.AllocHGlobal(outputData.Length);
            Marshal.Copy(inputData, 0, inputBuffer, inputData.Length);

            // Send and receive use the same offset. Offsets and lengths are cut to 16 bits, so an
            // offset of 70000 is passed as 4464.
            var ret = HilscherRTCW.DevExchangeIO(devNumber, (ushort) offsetAddress,
                (ushort) inputData.Length, inputBuffer,
                (ushort) offsetAddress, (ushort) outputData.Length, outputBuffer, 5000);
            // Output is copied back and both buffers are freed before the return code is checked,
            // so recvData is overwritten even when the exchange fails.
            Marshal.Copy(outputBuffer, outputData, 0, outputData.Length);
            Marshal.FreeHGlobal(inputBuffer);
            Marshal.FreeHGlobal(outputBuffer);
            if (ret != 0)
            {
                throw new Exception(String.Format("DevExchangeIO() failed with error code {0} ".Localize(), ret));
            }
        }

        public override void PreSubcomponentsInit()
        {
        }

        public override bool PostSubcomponentsInit()
        {
            return InitInternal(CardIndex);
        }

        public override void PreSubcomponentsDeInit()
        {
            DeInitInternal(CardIndex);
        }

        public void SendReceive(byte[] sendData, ref byte[] recvData, int offsetAddress, int slaveId)
        {
            lock (_syncSendReceive)
            {
                SendReceive(CardIndex, sendData, ref recvData, offsetAddress);
            }
        }


        public void Send(byte[] sendData, int offsetAddress, int slaveId)
        {
            lock (_syncSendReceive)
            {
                // A zero-length receive array turns the exchange into a send-only call with a
                // receive size of 0.
                var recvData = new byte[0];
                SendReceive(CardIndex, sendData, ref recvData, offsetAddress);
            }
        }

        public int GetSlavesOffsetAddress(int slaveId)
        {
            throw new NotSupportedException();
        }

        public void Close()
        {
            DeInitInternal(CardIndex);
        }
    }
}
