/*
 * Task that finds spectrometer devices and then prepares the one chosen from them. The caller may
 * first hand in a callback for the current try count, then calls ScanDevices to obtain the
 * candidate list and ConfigureSelectedDevice with its choice. Configuring stores the device and
 * its first hardware info record, with a substitute material number for simulated devices, and
 * turns off profile compatibility checks on profiled devices. ExecuteOperations does no work
 * itself.
 */
using CALREFEN.Common.Data;
using CALREFEN.Driver;
using CALREFEN.Driver.Actions;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer;
using System;
using System.Collections.Generic;
using System.Linq;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.HardwareDevice;
using Tool.TestCenter.ViewModel.Generic;


namespace Tool.TestCenter.Workflow.Tasks
{
    /// <summary>
    /// Registered under a fixed task name; the scan and configuration are driven by the caller, not
    /// by ExecuteOperations.
    /// </summary>
    [TaskName("TC-GEN.01")]
    public class TcTaskScanDevices : TcCenterTaskBase
    {
        /// <summary>
        /// Number of scan attempts used unless MaxScanTry is changed after construction.
        /// </summary>
        private const int MaxScanTryDefault = 5;
        /// <summary>
        /// Receives the current attempt number during ScanDevices; it stays null when Initialize is
        /// never called.
        /// </summary>
        private Action<int> _currentTryCountAction;

        public TcTaskScanDevices() : base()
        {
            MaxScanTry = MaxScanTryDefault;
        }

        public void Initialize(Action<int> currentTryCountAction)
        {
            _currentTryCountAction = currentTryCountAction;
        }

        public List<ISpectrometerDevice> ScanDevices()
        {
            // The previously configured device is de-initialised before the new scan starts.
            TcHardwareDeviceManager.DeInitDevice(SpectrometerDevice, true);
            LogInfo("Start scan for devices.");

            var tm = TestCenterTestManager.Instance;
            // In forced simulation the simulated configuration and simulated serial drive the
            // scan, otherwise the test block configuration and no serial.
            string eqPath = tm.HwDeviceMustBeSimulated ? tm.HwDeviceOscxConfigSimulated : GetEquipmentPathFromTestblock();

            var devices = TcHardwareDeviceManager.ScanDevices(tm.HwDeviceMustBeSimulated ? tm.HwDeviceSerialNumberSimulated : null, eqPath, MaxScanTry, _currentTryCountAction);
            LogInfo($"Devices found: {devices.Count}");

            // Each found device is logged with its first hardware info record; devices without
            // info are still returned, just not logged.
            foreach (var dev in devices)
            {
                string ip = dev.DeviceAddress;
                var list = TcHardwareDeviceManager.GetDeviceHardwareInfo(dev);
                if (list?.FirstOrDefault() is { } info)
                {
                    SetSapForSimulatedDevice(dev, info);
                    string msg = $"[Serial={info.DeviceSerial},  Materialnumber={info.SapNumber},  Ip={ip}]";
                    LogInfo(msg);
                }
            }

            return devices;
        }
        /// <summary>
        /// Only simulated devices get a material number: from the production order if known,
        /// otherwise the test manager's simulated value.
        /// </summary>
        private void SetSapForSimulatedDevice(ISpectrometerDevice dev, DeviceHardwareInfo deviceInfo)
        {
            if (TcHardwareDeviceManager.IsSimulated(dev))
            {
                deviceInfo.SapNumber = DataContext?.MaterialNumberByProductionOrderFromSap?.GetSpcNumberExcel();
                if (string.IsNullOrEmpty(deviceInfo.SapNumber))
                {
                    deviceInfo.SapNumber = TestCenterTestManager.Instance.HwDeviceSapSimulated;
                }
            }
        }
        public ISpectrometerDevice SpectrometerDevice { get; protected set; }
        public DeviceHardwareInfo DeviceInfo { get; protected set; }
        public int MaxScanTry { get; set; }
        public override TcTaskResult ExecuteOperations()
        {
            return TcTaskResult.Continue;
        }
        public virtual void ConfigureSelectedDevice(IDevice device)
        {
            SpectrometerDevice = device as ISpectrometerDevice;
            if (SpectrometerDevice == null)
            {
                LogError("No device found.");
                throw new TcTaskOperationException(TcTaskErrorNumber.SpectrometerDeviceNotAvailable, GetLocalizableErrorMsg(TcTaskErrorNumber.SpectrometerDeviceNotAvailable));
            }
            // The chosen device is de-initialised before its hardware info is read.
            TcHardwareDeviceManager.DeInitDevice(SpectrometerDevice, true);
            LogInfo("Start GetDeviceInfoFromHardware.");
            DeviceHardwareInfo deviceInfo = TcHardwareDeviceManager.GetDeviceHardwareInfo(SpectrometerDevice)?.FirstOrDefault();
            if (deviceInfo == null)
            {
                LogError("No device found.");
                throw new TcTaskOperationException(TcTaskErrorNumber.DeviceInfoNotAvailable, GetLocalizableErrorMsg(TcTaskErrorNumber.DeviceInfoNotAvailable));
            }
            SetSapForSimulatedDevice(SpectrometerDevice, deviceInfo);
            DeviceInfo = deviceInfo;

            if (!(device is ProfiledDevice spectrometerDevice))
            {
                LogWarn("Device is not a profiled device.");
                return;
            }
            LogInfo("Set CheckProfileCompatibility to false.");
            // The property is read back after setting it, and a value still true is treated as
            // failure and raises an exception.
            spectrometerDevice.CheckProfileCompatibility = false;
            if (spectrometerDevice.CheckProfileCompatibility)
            {
                LogError("CheckProfileCompatibility failed.");
                throw new TcTaskOperationException(TcTaskErrorNumber.CheckProfileCompatibilitySetFailed, GetLocalizableErrorMsg(TcTaskErrorNumber.CheckProfileCompatibilitySetFailed));
            }
        }
    }
}
