/*
 * Holds the shared part of the Cen hardware interfaces. Derived transports create the single
 * CenServer in PostSubcomponentsInit, and this base serializes commands by locking on that object,
 * discovers CAN addresses and closes the connection again. Discovered addresses are cached in
 * AvailableCanAddresses: PreSubcomponentsInit clears it, the derived init fills it through a
 * broadcast scan and FallbackForMissingAddresses, and IsCanAddressAvailable extends it on demand.
 * Once PreSubcomponentsDeInit has dropped the server, ExecuteCmd and Reconnect return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement;
using CALREFEN.Driver.Spectrometer.Centaurus.Frames;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver.Core;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    public abstract class CenSpectrometerInterfaceBase : SpectralInterfaceBase, ICenInterface
    {
        public CenServer CenServer { get; protected set; }
        /// <summary>
        /// Cache of CAN addresses reported by the hardware. It is only ever appended to, and only
        /// ResetAvailableCanAddresses empties it.
        /// </summary>
        protected List<byte> AvailableCanAddresses = new List<byte>();

        protected CenSpectrometerInterfaceBase()
        {
            CenServer = null;
        }

        #region IDeviceAddressHandling

        [Property("commandExecutionTimeout", "Timeout in ms", "Hardware Reference",
          "Minimum timeout in milliseconds for command execution",
          1000u, IsVisible = false)]
        public virtual uint CommandExecutionTimeoutMs { get; set; }

        public string DeviceAddress
        {
            get => ConnectionString;
            set => ConnectionString = value;
        }

        public bool CanScanForDeviceAddress => true;

        public virtual bool CanChangeDeviceAddress => false;

        public override void PreSubcomponentsInit()
        {
            ResetAvailableCanAddresses();
        }

        public override void PreSubcomponentsDeInit()
        {
            if (CenServer == null)
                return;

            // Closing under the lock lets a command already running in ExecuteCmd finish first.
            // The second null check covers another caller that closed the server while this one
            // waited.
            lock (CenServer)
            {
                if (CenServer == null)
                    return;

                CenServer.Close();
                CenServer = null;
            }
        }

        #endregion

        #region ICenInterface

        public abstract string ConnectionString { get; set; }

        public abstract DeviceConnectionType ConnectionType { get; }

        public abstract List<string> ScanConnections();

        public bool ExecuteCmd(IDeviceCmd cmd)
        {
            if (CenServer == null)
                return false;

            lock (CenServer)
            {
                // The null-conditional covers a server dropped between the check above and taking
                // the lock. A missing server yields false rather than an exception.
                return CenServer?.ExecuteCmd(cmd) ?? false;
            }
        }

        public bool Reconnect(int timeoutMs, bool checkConnectionAfter, int waitTimeBeforeReconnectMs)
        {
            // Forwards to CenServer with false as the third argument, and returns false when no
            // server exists.
            return CenServer?.Reconnect(timeoutMs, checkConnectionAfter, false, waitTimeBeforeReconnectMs) ?? false;
        }

        public byte[] GetAvailableCanAddresses(byte addr = 0xFF, int waitForBroadcastResultsMs = 2000)
        {
            lock (CenServer)
            {
                byte[] result = new byte[0];
                GetCanAddressesCmd cmd = new GetCanAddressesCmd();
                cmd.DestAddr = addr;
                cmd.MaxRetryCount = 7;
                string msg = addr == 0xFF
                    ? $"Did not find any component"
                    : $"Did not find component with CAN address {addr:X}h";
                // Outcomes: a successful command with an empty list throws a plain Exception, and
                // a failed command with a nonzero Status throws with that status in hex. A failed
                // command with Status 0 is reported as a communication error. The default addr
                // 0xFF selects the message about finding no component at all; any other value
                // names the address, e.g. 0x12 gives "12h".
                if (CenServer.ExecuteCmd(cmd))
                {
                    result = cmd.Addresses;
                    if (result.Length == 0)
                        throw new Exception(msg);
                }
                else
                {
                    if (cmd.Status != 0)
                        throw new Exception(msg + $" (error: {cmd.Status:X}h {cmd.StatusAsEnum})");

                    // find address 0xd4 explicitly (this is the lambda frame) and throw with a corresponding message.

                    var root = this.SearchParents<A10DeviceBase>();
                    // When an A10DeviceBase ancestor exists, the message names the frame model
                    // built from its IsA8 and IsA10c flags instead of the generic text.
                    if (addr == 0xd4 && root != null)
                        throw new CommunicationException(
                            $"Did not find OFRA{(root.IsA8 ? "8" : "10")}{(root.IsA10c ? "c" : "")}" +
                            $" (communication error with {CenServer.ConnectionString})");

                    throw new CommunicationException(msg + $" (communication error with {CenServer.ConnectionString})");
                }

                return result;
            }
        }

        public void ResetAvailableCanAddresses()
        {
            AvailableCanAddresses.Clear();
        }

        public bool IsCanAddressAvailable(byte address)
        {
            // A cached address answers at once; on a miss only the asked address is queried.
            // Because GetAvailableCanAddresses throws when nothing answers, a miss usually ends in
            // an exception. False comes back only when the query returned other addresses.
            if (AvailableCanAddresses.Contains(address))
                return true;
            // get available can addresses for specific address
            AvailableCanAddresses.AddRange(GetAvailableCanAddresses(address));
            return AvailableCanAddresses.Contains(address);
        }

        protected void FallbackForMissingAddresses()
        {
            // Runs only when discovery left the cache empty. The reset goes to the effective
            // address of the first connected CenSpectrometerFrame, or to 0x80 when there is none.
            // It then waits 3000 ms and reconnects with zero timeout, no check afterwards and a
            // 7000 ms wait, in the argument order used by Reconnect above.
            if (AvailableCanAddresses.Count > 0)
                return;

            // Components could not be discovered, try to reset first
            var frames = new List<CenSpectrometerFrame>();
            GetConnectedParentObjectsOfType<CenSpectrometerFrame, CenFrameBase>(this, frames);
            var firstFrame = frames.FirstOrDefault();
            var destAddr = firstFrame != null ? (byte) (firstFrame.LogicalAddress + firstFrame.LogicalAddressOffset) : (byte) 0x80;
            var moduleResetCmd = new ModuleResetCmd
            {
                DestAddr = destAddr,
                Mode =  ModuleResetMode.Reset,
                TimeoutMs = 1000,
            };
            CenServer.ExecuteCmd(moduleResetCmd);
            System.Threading.Thread.Sleep(3000);
            CenServer.Reconnect(0, false, false, 7000);
            // Fetch available can addresses...
            AvailableCanAddresses.AddRange(GetAvailableCanAddresses(0xFF, 100));
            if (AvailableCanAddresses.Count > 0)
                Logger.Warning("Reset of spectrometer interface was neccessary for component scan.");
        }

        public void ChangeDeviceAddress(string newIpAddress)
        {
            throw new NotSupportedException("Changing the device address is not supported.");
        }

        public string[] GetAvailableDeviceAdresses()
        {
            return ScanConnections().ToArray();
        }

        #endregion
    }
}
